/*
 * Places a building on a tile. Create instantiates a shared container prefab, and
 * StartConstruction loads the actual model from Resources at a path built from the recipe's id and
 * name. Connectable recipes also carry four side flags: on construction the building works them
 * out with its grid neighbours by calling CanConnect and Connect on them, and any change makes the
 * affected building reload its model through RefreshBuilding. Demolition clears the neighbours'
 * matching flags before destroying the object. Constructed buildings are tracked in the static
 * allBuildings list, and every loaded model gets a sorting order offset taken from its tile row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using strange.extensions.mediation.impl;


namespace TabTale
{
    namespace CityBuilders
    {
        public class BuildingView : GameView
        {
            #region Public Variables
            /// <summary>
            /// Set by Create; it decides the model path, whether side connections apply and which
            /// connection combinations are allowed.
            /// </summary>
            public Recipe recipe;

            /// <summary>
            /// The tile this building sits on; its neighbour grid and row index drive GetNeighbor
            /// and AdjustSortingOrder.
            /// </summary>
            public TileView parentTile;

            /// <summary>
            /// Parent of the loaded model and holder of the Animator that PlayAnimation triggers.
            /// </summary>
            public GameObject animatableContainer;

            public bool isOn;
            #endregion


            #region Injection
            [Inject]
            public RecipeManager recipeManager { get; set; }
            #endregion


            #region Public Methods
            /// <summary>
            /// Instantiates the container prefab and wires in the recipe and tile; the model itself
            /// is not loaded until StartConstruction. A HumanBuildingInteractionLauncher on the
            /// same object is given a reference back to this building.
            /// </summary>
            public static BuildingView Create(Recipe recipe, TileView parentTile)
            {
                BuildingView created = null;
                GameObject template = Resources.Load(buildingContainerPrefabPath) as GameObject;
                if (template != null)
                {
                    GameObject newObject = GameObject.Instantiate(template); ;
                    created = newObject.GetComponent<BuildingView>();
                    created.recipe = recipe;
                    created.parentTile = parentTile;
                }
                if (created.GetComponent<HumanBuildingInteractionLauncher>() != null)
                {
                    created.GetComponent<HumanBuildingInteractionLauncher>().buildingView = created;
                }
                return created;
            }

            /// <summary>
            /// Returns false if construction already ran or the model prefab is missing, and true
            /// once the model is loaded and scheduled to appear.
            /// </summary>
            public bool StartConstruction(float delay = 0.0f)
            {
                if (constructionComplete)
                {
                    Debug.LogWarning("The building has already been constructed.");
                    return false;
                }

                // Neighbours are resolved first because they set this building's side flags, which
                // GetBuildingPrefabPath reads in the next step.
                if (recipe.hasConnection)
                {
                    NotifyAdjacentBuildings();
                }

                string path = GetBuildingPrefabPath();
                GameObject template = Resources.Load(path) as GameObject;
                if (template == null)
                {
                    Debug.LogError(path + " doesn't exist!");
                    return false;
                }

                // The model starts inactive and is shown by UnhideBuilding after the delay;
                // parenting with worldPositionStays false keeps the prefab's local layout.
                childBuildingModel = GameObject.Instantiate(template);
                childBuildingModel.SetActive(false);
                childBuildingModel.transform.SetParent(animatableContainer.transform, false);
                // Each direct child is raised 0.01 units in local y; RefreshBuilding repeats this
                // so swapped models line up the same way.
                foreach (Transform t in childBuildingModel.transform)
                {
                    t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y + 0.01f, t.localPosition.z);
                }
                AdjustSortingOrder(childBuildingModel);
                // Marked complete before the model is visible, so a second call during the delay
                // is still rejected.
                constructionComplete = true;
                StartCoroutine(UnhideBuilding(delay));
                // Only buildings that reach this point enter allBuildings.
                allBuildings.Add(this);

                return true;
            }

            /// <summary>
            /// Runs through a coroutine so the building is removed after the delay; pass
            /// notifyAdjacentBuildings to unlink connected neighbours first.
            /// </summary>
            public void StartDemolition(float delay = 0.0f, bool notifyAdjacentBuildings = false)
            {
                StartCoroutine(StartDemolitionCoroutine(delay, notifyAdjacentBuildings));
            }

            public void PlayAnimation(BuildingAnimation animation)
            {
                // Each value maps to an Animator trigger on animatableContainer. FadeIn sets none,
                // and nothing happens without a container.
                if (animatableContainer != null)
                {
                    if (animation == BuildingAnimation.Shake)
                    {
                        animatableContainer.GetComponent<Animator>().SetTrigger("shake");
                    }
                    else if (animation == BuildingAnimation.ScaleIn)
                    {
                        animatableContainer.GetComponent<Animator>().SetTrigger("scaleIn");
                    }
                    else if (animation == BuildingAnimation.ScaleInNoDelay)
                    {
                        animatableContainer.GetComponent<Animator>().SetTrigger("scaleInNoDelay");
                    }
                    else if (animation == BuildingAnimation.FadeIn)
                    {
                    }
                    else if (animation == BuildingAnimation.Pop)
                    {
                        animatableContainer.GetComponent<Animator>().SetTrigger("pop");
                    }
                    else if (animation == BuildingAnimation.Squeeze)
                    {
                        animatableContainer.GetComponent<Animator>().SetTrigger("squeeze");
                    }
                }
            }


            /// <summary>
            /// If the model has not been shown yet, the request is remembered and UnhideBuilding
            /// calls this again right after activating the model. Otherwise it disables every
            /// Animator and legacy Animation under this object.
            /// </summary>
            public void StopAllAnimations()
            {
                if (childBuildingModel == null || !childBuildingModel.activeSelf)
                {
                    removeAllAnimationsAfterDelay = true;
                    return;
                }

                foreach (var anim in transform.GetComponentsInChildren<Animator>())
                {
                    anim.enabled = false;
                }

                foreach (var anim in transform.GetComponentsInChildren<Animation>())
                {
                    anim.enabled = false;
                }
            }

            /// <summary>
            /// True from the moment the demolition coroutine starts, including its delay.
            /// </summary>
            public bool IsBeingDemolished()
            {
                return isBeingDemolished;
            }

            /// <summary>
            /// Setting transform.parent keeps world values, so the prefab's local rotation and
            /// scale are saved and restored to keep their authored values. The effect is centred on
            /// the building and destroyed after 8 s.
            /// </summary>
            public void LaunchFireworks()
            {
                GameObject fireworks = GameObject.Instantiate(fireworksPrefab);
                Vector3 rotation = fireworks.transform.localEulerAngles;
                Vector3 scale = fireworks.transform.localScale;
                fireworks.transform.parent = gameObject.transform;
                fireworks.transform.localPosition = Vector3.zero;
                fireworks.transform.localEulerAngles = rotation;
                fireworks.transform.localScale = scale;
                Destroy(fireworks, 8f);
            }
            #endregion



            #region Private Variables
            /// <summary>
            /// Backing field for allBuildings, shared by every instance and created on first
            /// access.
            /// </summary>
            private static List<BuildingView> _allBuildings;
            /// <summary>
            /// Which sides link to a neighbour with a compatible recipe. They choose the model
            /// suffix and are changed by neighbours through Connect, NotifyAdjacentBuildings and
            /// demolition.
            /// </summary>
            protected bool connectedLeft;
            protected bool connectedRight;
            protected bool connectedTop;
            protected bool connectedBottom;
            /// <summary>
            /// The currently loaded model instance, replaced by RefreshBuilding.
            /// </summary>
            private GameObject childBuildingModel;
            private bool constructionComplete;
            /// <summary>
            /// Set by StopAllAnimations while the model is still hidden and consumed by
            /// UnhideBuilding.
            /// </summary>
            private bool removeAllAnimationsAfterDelay;
            private bool isBeingDemolished;

            /// <summary>
            /// Found on the first GetSprite call and shared by all buildings after that.
            /// </summary>
            private static SpriteContainer buildingSpriteContainer;

            private const string buildingContainerPrefabPath = "Prefabs/Buildings/Building";
            private const string buildingPrefabRootPath = "Prefabs/Buildings";
            private const string buildingSpriteContainerName = "BuildingSpriteContainer";
            #endregion


            #region Private Methods
            private IEnumerator StartDemolitionCoroutine(float delay, bool notifyAdjacentBuildings = false)
            {
                // Set before the wait so IsBeingDemolished already reports true during the delay.
                isBeingDemolished = true;
                yield return new WaitForSeconds(delay);

                if (notifyAdjacentBuildings)
                {
                    // For each side this building is linked on, a neighbour holding a recipe loses
                    // its facing flag and reloads its model, e.g. a link on Top clears the upper
                    // neighbour's connectedBottom.
                    if (connectedTop || connectedRight || connectedBottom || connectedLeft)
                    {
                        var nTop = GetNeighbor(BuildingConnection.Top);
                        var nRight = GetNeighbor(BuildingConnection.Right);
                        var nBottom = GetNeighbor(BuildingConnection.Bottom);
                        var nLeft = GetNeighbor(BuildingConnection.Left);

                        if (nTop.recipeID != Recipe.BAD_RECIPE_ID && connectedTop)
                        {
                            nTop.building.connectedBottom = false;
                            nTop.building.RefreshBuilding();
                        }

                        if (nRight.recipeID != Recipe.BAD_RECIPE_ID && connectedRight)
                        {
                            nRight.building.connectedLeft = false;
                            nRight.building.RefreshBuilding();
                        }

                        if (nBottom.recipeID != Recipe.BAD_RECIPE_ID && connectedBottom)
                        {
                            nBottom.building.connectedTop = false;
                            nBottom.building.RefreshBuilding();
                        }

                        if (nLeft.recipeID != Recipe.BAD_RECIPE_ID && connectedLeft)
                        {
                            nLeft.building.connectedRight = false;
                            nLeft.building.RefreshBuilding();
                        }
                    }
                }

                // OnDestroy removes it again; List.Remove on an absent item just returns false.
                allBuildings.Remove(this);
                Destroy(gameObject);
            }

            /// <summary>
            /// Looks the sprite up by recipe id in the SpriteContainer that is found by object name
            /// on first use.
            /// </summary>
            public static Sprite GetSprite(Recipe recipe)
            {
                if (buildingSpriteContainer == null)
                {
                    buildingSpriteContainer = GameObject.Find(buildingSpriteContainerName).GetComponent<SpriteContainer>();
                }
                return buildingSpriteContainer.GetSprite(recipe.id);
            }

            /// <summary>
            /// Waits for the delay, shows the model and then applies any stop request made while it
            /// was hidden.
            /// </summary>
            private IEnumerator UnhideBuilding(float delay)
            {
                yield return new WaitForSeconds(delay);
                childBuildingModel.SetActive(true);

                if (removeAllAnimationsAfterDelay)
                {
                    StopAllAnimations();
                }
                yield return new WaitForSeconds(delay);
            }

            /// <summary>
            /// Example: id 12 and name Road with only connectedTop give
            /// Prefabs/Buildings/12_Road_TopBottom; recipes without connections get no suffix.
            /// </summary>
            private string GetBuildingPrefabPath()
            {
                string fileName = recipe.id + "_" + recipe.name; //ID_NAME
                if (recipe.hasConnection)
                {
                    // Append the suffix for connectable buildings.
                    fileName += GetBuildingConnectionPostfix();
                }

                return buildingPrefabRootPath + "/" + fileName;
            }

            /// <summary>
            /// Sides are appended in Top, Right, Bottom, Left order, e.g. Top and Right give
            /// _TopRight. No link maps to _RightLeft, a lone Top or Bottom to _TopBottom, and a
            /// lone Right or Left to _RightLeft, so an unlinked or single-linked piece loads a
            /// straight model.
            /// </summary>
            private string GetBuildingConnectionPostfix()
            {
                string result = "_";
                if (!connectedTop && !connectedRight && !connectedBottom && !connectedLeft)
                {
                    return "_RightLeft";
                }

                if (connectedTop)
                { 
                    result += "Top";
                }

                if (connectedRight)
                {
                    result += "Right";
                }

                if (connectedBottom)
                {
                    result += "Bottom";
                }

                if (connectedLeft)
                {
                    result += "Left";
                }

                if (result == "_Top" || result == "_Bottom")
                {
                    return "_TopBottom";
                }

                if (result == "_Right" || result == "_Left")
                {
                    return "_RightLeft";
                }

                return result;
            }

            /// <summary>
            /// Reads the tile's neighbour grid, whose centre cell is [2][2]: the first index moves
            /// up or down and the second moves left or right. A null grid or a None side yields the
            /// placeholder neighbour carrying BAD_RECIPE_ID.
            /// </summary>
            public Neighbor GetNeighbor(BuildingConnection connection)
            {
                List<List<Neighbor>> neighborGrid = parentTile.GetNeighborGrid(3);
                Neighbor neighborAtPosition = new Neighbor(null, Recipe.BAD_RECIPE_ID);
                if (neighborGrid != null)
                {
                    if (connection == BuildingConnection.Top)
                    {
                        neighborAtPosition = neighborGrid[1][2];
                    }
                    else if (connection == BuildingConnection.Right)
                    {
                        neighborAtPosition = neighborGrid[2][3];
                    }
                    else if (connection == BuildingConnection.Bottom)
                    {
                        neighborAtPosition = neighborGrid[3][2];
                    }
                    else if (connection == BuildingConnection.Left)
                    {
                        neighborAtPosition = neighborGrid[2][1];
                    }
                }
                return neighborAtPosition;
            }

            /// <summary>
            /// Collects, in Top, Right, Bottom, Left order, the tiles on sides that both exist and
            /// are flagged as linked.
            /// </summary>
            public List<TileView> GetConnectedNeighborTiles()
            {
                List<TileView> connectedTiles = new List<TileView>();
                var connectedNeighbor = GetNeighbor(BuildingConnection.Top);
                if (connectedNeighbor.tile != null && connectedTop)
                {
                    connectedTiles.Add(connectedNeighbor.tile);
                }
                connectedNeighbor = GetNeighbor(BuildingConnection.Right);
                if (connectedNeighbor.tile != null && connectedRight)
                {
                    connectedTiles.Add(connectedNeighbor.tile);
                }
                connectedNeighbor = GetNeighbor(BuildingConnection.Bottom);
                if (connectedNeighbor.tile != null && connectedBottom)
                {
                    connectedTiles.Add(connectedNeighbor.tile);
                }
                connectedNeighbor = GetNeighbor(BuildingConnection.Left);
                if (connectedNeighbor.tile != null && connectedLeft)
                {
                    connectedTiles.Add(connectedNeighbor.tile);
                }
                return connectedTiles;
            }

            /// <summary>
            /// For connectable recipes, copies the old building's side flags only when this recipe
            /// allows that combination and returns false otherwise. Recipes without connections
            /// return true and copy nothing.
            /// </summary>
            private bool InheritPropertiesFromBuilding(BuildingView oldBuilding)
            {
                if (recipe.hasConnection)
                {
                    string connectionString = ConstructConnectionString(oldBuilding.connectedTop, oldBuilding.connectedRight, oldBuilding.connectedBottom, oldBuilding.connectedLeft);
                    if (recipe.connections.Contains(connectionString))
                    {
                        connectedTop = oldBuilding.connectedTop;
                        connectedRight = oldBuilding.connectedRight;
                        connectedBottom = oldBuilding.connectedBottom;
                        connectedLeft = oldBuilding.connectedLeft;
                    }
                    else
                        return false;
                }
                return true;
            }

            /// <summary>
            /// Called on a neighbour with the new building as the argument. A different recipe id
            /// must be listed in relatedRecipes. The method then adds the requested side to the
            /// current flags and checks the result, e.g. an existing connectedLeft plus a request
            /// from Right gives RightLeft, which must be in recipe.connections.
            /// </summary>
            private bool CanConnect(BuildingView building, BuildingConnection from)
            {
                if (!recipe.hasConnection)
                {
                    return false;
                }

                if (!string.Equals(recipe.id, building.recipe.id))
                {
                    if (recipe.relatedRecipes == null || !recipe.relatedRecipes.Contains(building.recipe.id))
                    {
                        return false;
                    }
                }

                var newTop = from == BuildingConnection.Top ? true : connectedTop;
                var newRight = from == BuildingConnection.Right ? true : connectedRight;
                var newBottom = from == BuildingConnection.Bottom ? true : connectedBottom;
                var newLeft = from == BuildingConnection.Left ? true : connectedLeft;
                var nextPrefab = ConstructConnectionString(newTop, newRight, newBottom, newLeft);

                if (recipe.connections.Contains(nextPrefab))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }

            /// <summary>
            /// None is logged as an error and mapped to Top.
            /// </summary>
            private BuildingConnection OppositeSide(BuildingConnection side)
            {
                if (side == BuildingConnection.Top)
                {
                    return BuildingConnection.Bottom;
                }
                else if (side == BuildingConnection.Right)
                {
                    return BuildingConnection.Left;
                }
                else if (side == BuildingConnection.Bottom)
                {
                    return BuildingConnection.Top;
                }
                else if (side == BuildingConnection.Left)
                {
                    return BuildingConnection.Right;
                }
                Debug.LogError("OppositeSide() was passed an invalid value: None.");
                return BuildingConnection.Top;
            }

            /// <summary>
            /// Sets the flag for the side the caller sits on and reloads the model. It returns
            /// false on every path, including success.
            /// </summary>
            private bool Connect(BuildingView building, BuildingConnection from)
            {
                if (!recipe.hasConnection)
                {
                    Debug.LogError("\"" + building.name + "\" doesn't support rotation. Please use Connect() to verify before calling Connect().");
                    return false;
                }

                if (!string.Equals(recipe.id, building.recipe.id))
                {
                    if (recipe.relatedRecipes == null || !recipe.relatedRecipes.Contains(building.recipe.id))
                    {
                        Debug.LogError("\"" + building.name + "\" can't be connected or rotated anymore. Please use Connect() to verify before calling Connect().");
                        return false;
                    }
                }

                if (from == BuildingConnection.Top)
                {
                    connectedTop = true;
                }
                else if (from == BuildingConnection.Right)
                {
                    connectedRight = true;
                }
                else if (from == BuildingConnection.Bottom)
                {
                    connectedBottom = true;
                }
                else if (from == BuildingConnection.Left)
                {
                    connectedLeft = true;
                }

                RefreshBuilding();
                return false;
            }

            /// <summary>
            /// Builds the key used in recipe.connections, without the underscore that
            /// GetBuildingConnectionPostfix adds. With no side set it reads connections[0], so that
            /// case needs a non-empty list. A lone Top or Bottom becomes TopBottom, and a lone
            /// Right or Left becomes RightLeft.
            /// </summary>
            private string ConstructConnectionString(bool top, bool right, bool bottom, bool left)
            {
                if (!recipe.hasConnection)
                {
                    return string.Empty;
                }

                string result = string.Empty;
                if (!top && !right && !bottom && !left)
                {
                    result = recipe.connections[0];
                }

                if (top)
                {
                    result += "Top";
                }

                if (right)
                {
                    result += "Right";
                }

                if (bottom)
                {
                    result += "Bottom";
                }

                if (left)
                {
                    result += "Left";
                }

                if (result == "Top" || result == "Bottom")
                {
                    result = "TopBottom";
                }

                if (result == "Right" || result == "Left")
                {
                    result = "RightLeft";
                }

                return result;
            }

            /// <summary>
            /// Reloads the model for the current side flags and swaps it in; a missing prefab
            /// leaves the old model in place. The new model is placed at the container's origin,
            /// nudged and re-sorted as in StartConstruction, but it is not hidden first.
            /// </summary>
            private void RefreshBuilding()
            {
                string path = GetBuildingPrefabPath();
                GameObject newPrefab = Resources.Load(path) as GameObject;
                if (newPrefab == null)
                {
                    Debug.LogError("Can't refresh. " + path + " doesn't exist!");
                    return;
                }
                GameObject newBuildingModel = GameObject.Instantiate(newPrefab);
                if (newBuildingModel == null)
                {
                    Debug.LogError("Can't refresh. " + path + " can't be instantiated!");
                    return;
                }
                GameObject oldBuildingModel = childBuildingModel;
                childBuildingModel = newBuildingModel;
                childBuildingModel.transform.SetParent(animatableContainer.transform, false);
                childBuildingModel.transform.localPosition = Vector3.zero;

                if (oldBuildingModel != null)
                {
                    // Unity's Destroy takes effect at the end of the frame, after the new model is
                    // already in place.
                    Destroy(oldBuildingModel);
                }
                foreach (Transform t in childBuildingModel.transform)
                {
                    t.localPosition = new Vector3(t.localPosition.x, t.localPosition.y + 0.01f, t.localPosition.z);
                }
                AdjustSortingOrder(childBuildingModel);
            }

            /// <summary>
            /// Works out this building's side flags while it is being built and updates the
            /// neighbours to match.
            /// </summary>
            private void NotifyAdjacentBuildings()
            {
                var nTop = GetNeighbor(BuildingConnection.Top);
                var nRight = GetNeighbor(BuildingConnection.Right);
                var nBottom = GetNeighbor(BuildingConnection.Bottom);
                var nLeft = GetNeighbor(BuildingConnection.Left);

                // Each neighbour is asked whether it could link back on its facing side, e.g. the
                // upper neighbour is asked about its Bottom.
                var canConnectTop = nTop.building == null ? false : nTop.building.CanConnect(this, OppositeSide(BuildingConnection.Top));
                var canConnectRight = nRight.building == null ? false : nRight.building.CanConnect(this, OppositeSide(BuildingConnection.Right));
                var canConnectBottom = nBottom.building == null ? false : nBottom.building.CanConnect(this, OppositeSide(BuildingConnection.Bottom));
                var canConnectLeft = nLeft.building == null ? false : nLeft.building.CanConnect(this, OppositeSide(BuildingConnection.Left));

                // A connectable neighbour that cannot link drops its flag towards this tile and
                // reloads its model.
                if (!canConnectTop && nTop.building != null && nTop.building.recipe !=null && nTop.building.recipe.hasConnection)
                {
                    nTop.building.connectedBottom = false;
                    nTop.building.RefreshBuilding();
                }
                if (!canConnectRight && nRight.building != null && nRight.building.recipe != null && nRight.building.recipe.hasConnection)
                {
                    nRight.building.connectedLeft = false;
                    nRight.building.RefreshBuilding();
                }
                if (!canConnectBottom && nBottom.building != null && nBottom.building.recipe != null && nBottom.building.recipe.hasConnection)
                {
                    nBottom.building.connectedTop = false;
                    nBottom.building.RefreshBuilding();
                }
                if (!canConnectLeft && nLeft.building != null && nLeft.building.recipe != null && nLeft.building.recipe.hasConnection)
                {
                    nLeft.building.connectedRight = false;
                    nLeft.building.RefreshBuilding();
                }

                // Candidates are gathered in Top, Right, Bottom, Left order, the same order the
                // recipe keys use.
                List<string> possibleConnections = new List<string>();
                if (canConnectTop)
                {
                    possibleConnections.Add("Top");
                }
                if (canConnectRight)
                {
                    possibleConnections.Add("Right");
                }
                if (canConnectBottom)
                {
                    possibleConnections.Add("Bottom");
                }
                if (canConnectLeft)
                {
                    possibleConnections.Add("Left");
                }

                // If 0 connections or more than 1 connection, we don't need to construct anything.
                string extraNeighbor = string.Empty;
                // A lone candidate is paired with its opposite side to form a straight key, e.g.
                // Left becomes Right, Left, read as RightLeft. Opposites of Top and Right are
                // appended, and those of Bottom and Left are prefixed, to keep that order.
                if (possibleConnections.Count == 1)
                {
                    var currentConnection = possibleConnections[0];
                    if (string.Equals(currentConnection, "Top"))
                    {
                        extraNeighbor = "Bottom";
                        possibleConnections.Add(extraNeighbor);
                    }
                    else if (string.Equals(currentConnection, "Right"))
                    {
                        extraNeighbor = "Left";
                        possibleConnections.Add(extraNeighbor);
                    }
                    else if (string.Equals(currentConnection, "Bottom"))
                    {
                        extraNeighbor = "Top";
                        possibleConnections.Insert(0, extraNeighbor);
                    }
                    else if (string.Equals(currentConnection, "Left"))
                    {
                        extraNeighbor = "Right";
                        possibleConnections.Insert(0, extraNeighbor);
                    }
                }

                // Check to see if the possible connections list matches a valid connection.
                var foundConnection = false;
                // Tries the full concatenation and, while the recipe lacks it, drops the last side
                // and retries, e.g. TopRightLeft, then TopRight, then Top. The loop ends when a
                // key matches or the list is empty.
                while (possibleConnections.Count > 0 && foundConnection == false)
                {
                    var nextPrefab = "";
                    foreach (var connection in possibleConnections)
                    {
                        nextPrefab += connection;
                    }
                    if (recipe.connections.Contains(nextPrefab))
                    {
                        foundConnection = true;
                    }
                    else
                    {
                        possibleConnections.RemoveAt(possibleConnections.Count - 1);
                    }
                }

                // Only apply the new properties if we have a valid connection.
                if (foundConnection)
                {
                    // The added opposite side only helps matching, so it is removed before
                    // linking; Remove does nothing if that side was already trimmed or none was
                    // added.
                    possibleConnections.Remove(extraNeighbor);
                    // Each remaining side links both ways. The neighbour gets its facing flag
                    // through Connect, which reloads its model, and this building sets its own
                    // flag, which StartConstruction reads next.
                    foreach (var connection in possibleConnections)
                    {
                        if (string.Equals(connection, "Top") && nTop.building != null)
                        {
                            nTop.building.Connect(this, BuildingConnection.Bottom);
                            connectedTop = true;
                        }
                        else if (string.Equals(connection, "Right") && nRight.building != null)
                        {
                            nRight.building.Connect(this, BuildingConnection.Left);
                            connectedRight = true;
                        }
                        else if (string.Equals(connection, "Bottom") && nBottom.building != null)
                        {
                            nBottom.building.Connect(this, BuildingConnection.Top);
                            connectedBottom = true;
                        }
                        else if (string.Equals(connection, "Left") && nLeft.building != null)
                        {
                            nLeft.building.Connect(this, BuildingConnection.Right);
                            connectedLeft = true;
                        }
                    }
                }
            }

            /// <summary>
            /// Lower row indices get larger offsets: row 0 adds 80, row 3 adds 50 and row 8 adds 0.
            /// The offset is added to existing orders, and both callers pass a freshly instantiated
            /// model. Inactive children are included because StartConstruction calls this while the
            /// model is still hidden.
            /// </summary>
            private void AdjustSortingOrder(GameObject building)
            {
                var tileRow = parentTile.rowIndex;
                var offset = 10 * (8 - tileRow); //how many rows from the bottom
                foreach (var r in building.GetComponentsInChildren<Renderer>(true))
                {
                    if (!(r is ParticleSystemRenderer)) // offset once, by the particle loop below
                        r.sortingOrder += offset;
                }

                foreach (var particles in building.GetComponentsInChildren<ParticleSystem>(true))
                {
                    particles.GetComponent<Renderer>().sortingOrder += offset;
                }
            }
            #endregion

            #region Accessors
            /// <summary>
            /// Holds only constructed buildings; demolition and OnDestroy remove them.
            /// </summary>
            public static List<BuildingView> allBuildings
            {
                get
                {
                    if (_allBuildings == null)
                    {
                        _allBuildings = new List<BuildingView>();
                    }
                    return _allBuildings;
                }
            }

            /// <summary>
            /// The out parameters run Left, Right, Top, Bottom, unlike the Top-first order used
            /// elsewhere in this class.
            /// </summary>
            public void GetBuildingConnections(out bool connectedLeft, out bool connectedRight, out bool connectedTop, out bool connectedBottom)
            {
                connectedLeft = this.connectedLeft;
                connectedRight = this.connectedRight;
                connectedTop = this.connectedTop;
                connectedBottom = this.connectedBottom;
            }
            #endregion

            /// <summary>
            /// Also covers buildings destroyed without StartDemolition; removing one that is
            /// already absent is harmless.
            /// </summary>
            protected override void OnDestroy()
            {
                base.OnDestroy();
                allBuildings.Remove(this);
            }

            #region Effects
            /// <summary>
            /// Prefab instantiated by LaunchFireworks.
            /// </summary>
            public GameObject fireworksPrefab;
            #endregion

            /// <summary>
            /// Searches this object and its children.
            /// </summary>
            public HumanBuildingInteractionLauncher GetHumanBuildingInteraction()
            {
                return GetComponentInChildren<HumanBuildingInteractionLauncher>();
            }
        }
    }
  }
