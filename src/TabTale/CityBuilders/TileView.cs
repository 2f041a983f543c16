/*
 * Represents one tile of a ground made of rings of tiles, and turns pointer input on it into
 * camera signals (drag, scroll, pinch) or into a tap that builds, destroys, places a reward or
 * plays a peek animation. A tap with a ground element selected goes through StartConstruction,
 * which looks up the recipe made from the current building plus that element, builds recipe "300"
 * at once while ScaffoldDelayRoutine holds the real recipe in the queued fields and counts down,
 * and then builds the real one. After a building appears, the tile searches a five-by-five
 * neighbourhood for 2x2 or 2x3 blocks whose recipes combine into a special recipe. On a match this
 * tile becomes the main tile, every tile of the block links back to it, and their buildings and
 * ground vertices are merged under one building. Static fields are shared by all tiles, while the
 * construction and effect coroutines share the queued fields and the inConstruction flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;
using TabTale.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TabTale.CityBuilders
{
    /// <summary>
    /// Implements the EventSystems pointer interfaces plus IPinchHandler so each tile's collider
    /// receives input; drag, scroll and pinch are only forwarded as signals, and only a press
    /// released without an intervening drag becomes a tap.
    /// </summary>
    public class TileView : GameView, IScrollHandler, IDragHandler, IBeginDragHandler, IPointerDownHandler, IPointerUpHandler, IEndDragHandler, IPinchHandler
    {
        /// <summary>
        /// Resource paths loaded at run time through Resources.Load;
        /// ShowConstructionEffectCoroutine picks among the three construction paths by effect type,
        /// and any type other than Wet or Road gets the dust one.
        /// </summary>
        private const string CONSTRUCTION_EFFECT_DUST_PREFAB_PATH = "Prefabs/Buildings/ConstructionParticleDust";
        private const string CONSTRUCTION_EFFECT_WET_PREFAB_PATH  = "Prefabs/Buildings/ConstructionParticleWet";
        private const string CONSTRUCTION_EFFECT_ROAD_PREFAB_PATH = "Prefabs/Buildings/ConstructionParticleRoad";
        private const string INVALID_PARTICLE_PREFAB_PATH        = "Prefabs/Buildings/InvalidParticle";
        private const string BUILDING_TIME_POPUP_VIEW_PREFAB_PATH = "Prefabs/UI/BuildingTimePopupView";

        /// <summary>
        /// Static, so both switches apply to every tile at once: with the first set, a release only
        /// counts on tiles that currently hold a highlight object, and with the second set the
        /// three drag handlers return without dispatching anything.
        /// </summary>
        public static bool                     onlyProcessClicksOnHighlightedTiles;
        public static bool                     dragDisabled;
        /// <summary>
        /// Shared by all tiles, so tapping a different tile continues the same tap sequence;
        /// tappedBuilding keeps the building of the tile peeked at last, which is null when that
        /// tile had none.
        /// </summary>
        public static BuildingView             tappedBuilding;
        private static int                     tapCount = 0;
        private static DateTime                tapDate;

        /// <summary>
        /// Cached from Ground.Instance in Awake; Initialize, the neighbour search and the vertex
        /// code all read it, so Awake has to have run before they are called.
        /// </summary>
        private              Ground                     groundScript;
        public               Transform                  buildingRootTransform;
                      /// <summary>
                      /// The building currently on this tile. PositionBuilding sets it and the
                      /// destroy paths clear it, which is why coroutines check it again after every
                      /// wait.
                      /// </summary>
                      [HideInInspector]
        public               BuildingView               building;
        /// <summary>
        /// shouldTriggerClick is raised on press and lowered when a drag begins or after a release,
        /// so only a press released without dragging reaches the tap code. inConstruction is raised
        /// while a construction or invalid effect is showing and lowered when that effect ends with
        /// no countdown left.
        /// </summary>
        private              bool                       shouldTriggerClick;
        private              bool                       inConstruction;
                      /// <summary>
                      /// Set on tiles absorbed into a multi-tile building to the recipe ID their
                      /// own building had, except on the unused cell of a 2x3 block, and cleared
                      /// again when that building is destroyed.
                      /// </summary>
                      [HideInInspector]
        public               string                     baseRecipeID;
        /// <summary>
        /// Non-null while this tile belongs to a multi-tile building and pointing at the tile that
        /// owns the merged building. The main tile points at itself too, because StartConstruction
        /// sets the link on every cell of the block and every candidate block contains the main
        /// tile.
        /// </summary>
        public               TileView                   specialBuildingMainTile;
        /// <summary>
        /// The cells of a multi-tile building, kept on its main tile so DestroyMultiBuilding can
        /// release each member tile.
        /// </summary>
        private              List<Neighbor>             reservedNeighbors;
        /// <summary>
        /// rowIndex and colIndex feed the locked-land check; the four corner indices address ground
        /// vertices and are also gathered in fourIndices in the order upper left, upper right,
        /// lower left, lower right.
        /// </summary>
        public               int                        rowIndex;
        public               int                        colIndex;
        public               int                        upperLeftIndex;
        public               int                        upperRightIndex;
        public               int                        lowerLeftIndex;
        public               int                        lowerRightIndex;
                      /// <summary>
                      /// The queued fields hold the real recipe while recipe "300" occupies the
                      /// tile. ScaffoldDelayRoutine fills them and counts queuedSecondsLeft down
                      /// each frame, the destroy paths reset them so the countdown stops without
                      /// building, and RestartScaffoldDelay reads them to resume a countdown.
                      /// </summary>
                      [HideInInspector]
        public               Recipe                     queuedRecipe;
                      [HideInInspector]
        public               bool                       isQueuedRecipeNewlyDiscovered;
                      [HideInInspector]
        public               bool                       isQueuedRecipeSpecial;
                      [HideInInspector]
        public               float                      queuedSecondsLeft;

        /// <summary>
        /// Instantiated once per whole happiness unit by AddRandomHappinessRoutine, as a child of
        /// this tile.
        /// </summary>
        [SerializeField]
        private              GameObject                 happinessPrefab;

        /// <summary>
        /// The single highlight instance, or null; IsHighlighted is only a null test on it.
        /// </summary>
        private              GameObject                 highlight;
        private              List<int>                  _fourIndices;
        
        /// <summary>
        /// Filled by the injection framework through the Inject attribute; the signals are how this
        /// view reports input, taps and building changes to the rest of the game.
        /// </summary>
        [Inject]
        public PinchStartSignal pinchStartSignal { get; set; }
        [Inject]
        public PinchEndSignal pinchEndSignal { get; set; }
        [Inject]
        public RewardTimeStateModel rewardTimeStateModel{ get; set;}
        [Inject]
        public TutorialStateModel tutorialStateModel { get; set; }
        [Inject]
        public GeneralParameterConfigModel generalParameterConfigModel { get; set; }
        [Inject]
        public TileClickedSignal               tileClickedSignal { get; set; }
        [Inject]
        public ScreenBeganDragSignal           screenBeganDragSignal { get; set; }
        [Inject]
        public ScreenDraggedSignal             screenDraggedSignal { get; set; }
        [Inject]
        public ScreenEndedDragSignal           screenEndedDragSignal { get; set; }
        [Inject]
        public RewardConsumedSignal            rewardConsumedSignal { get; set; }
        [Inject]
        public NewBuildingSignal               newBuildingSignal { get; set; }
        [Inject]
        public ConstructedBuildingSignal       constructedBuildingSignal { get; set; }
        [Inject]
        public DestroyedBuildingSignal         destroyedBuildingSignal { get; set; }
        [Inject]
        public ElementConsumedSignal           elementConsumedSignal { get; set; }
        [Inject]
        public RecipeManager                   recipeManager { get; set; }
        [Inject]
        public ElementSelector                 elementSelector { get; set; }
        [Inject]
        public SoundManager                    soundManager { get; set; }
        [Inject]
        public TabTale.Analytics.IAnalyticsService analytics { get; set; }

        /// <summary>
        /// No pinch measurement happens here; the tile only dispatches the start and end signals.
        /// </summary>
        public void OnStartPinch()
        {
            pinchStartSignal.Dispatch();
        }

        public void OnEndPinch()
        {
            pinchEndSignal.Dispatch();
        }

        [Inject]
        public ScreenScrollSignal                   screenScrollSignal { get; set; }
        /// <summary>
        /// Forwards the scroll delta unchanged and, unlike the drag handlers, does not check
        /// dragDisabled.
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            screenScrollSignal.Dispatch(eventData.scrollDelta);
        }

        public List<int> fourIndices
        {
            get { return _fourIndices; }
        }

        protected override void Awake()
        {
            base.Awake();
            groundScript = Ground.Instance;
        }

        /// <summary>
        /// Passes the pointer movement since the previous event to screenDraggedSignal listeners;
        /// nothing is moved here.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (dragDisabled)
            {
                return;
            }

            screenDraggedSignal.Dispatch(eventData.delta);
        }

        /// <summary>
        /// Clearing shouldTriggerClick here is what cancels the tap, so a press that turns into a
        /// drag is not treated as a click on release. With drag disabled this returns first, the
        /// flag stays set, and a dragged press still counts as a tap.
        /// </summary>
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (dragDisabled)
            {
                return;
            }

            shouldTriggerClick = false;
            screenBeganDragSignal.Dispatch();
        }

        /// <summary>
        /// Reports only the horizontal part of the last movement delta.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            if (dragDisabled)
            {
                return;
            }

            screenEndedDragSignal.Dispatch(eventData.delta.x);
        }

        /// <summary>
        /// Every press arms the tap and, unless drags are disabled, sends the ended-drag signal
        /// with zero delta, the same signal OnEndDrag sends with the drag's last horizontal delta.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            shouldTriggerClick = true;
            if (!dragDisabled)
            {
                screenEndedDragSignal.Dispatch(0);
            }
        }        
        
        /// <summary>
        /// Under the highlight-only rule, releases on unhighlighted tiles are dropped. A tap on a
        /// locked tile opens the more-land store and goes no further; otherwise the clicked signal
        /// goes out first and then the tile handles the tap itself.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (shouldTriggerClick)
            {
                shouldTriggerClick = false;
                if (!onlyProcessClicksOnHighlightedTiles || (onlyProcessClicksOnHighlightedTiles && IsHighlighted()))
                {
                    if (Ground.Instance.IsLockedTile(rowIndex, colIndex, false))
                    {
                        StorePopupView.ShowGetMoreLandStore();
                    }
                    else
                    {
                        tileClickedSignal.Dispatch(this);

                        OnTileClicked(this);
                    }
                }
            }
        }

        /// <summary>
        /// Picks one action per tap, tested in this order: the time popup for a long countdown,
        /// junk, the selected element, the selected reward item, and finally a peek with an
        /// escalating tap sound.
        /// </summary>
        private void OnTileClicked(TileView tile)
        {
            if (tile != this)
            {
                return;
            }

            // A long countdown shows the time popup instead of acting: on this tile from 30
            // seconds left, or on the main tile of a multi-tile building above 30. The popup is
            // bound to the main tile when there is one, so every member tile shows the same
            // countdown.
            if ((inConstruction && queuedSecondsLeft >= 30) || (specialBuildingMainTile != null && specialBuildingMainTile.inConstruction == true && specialBuildingMainTile.queuedSecondsLeft > 30))
            {
                // The popup is parented under the object found by the name PopupCanvas, then reset
                // to unit scale at the canvas origin.
                GameObject popup = GameObject.Instantiate(Resources.Load<GameObject>(BUILDING_TIME_POPUP_VIEW_PREFAB_PATH));
                popup.transform.SetParent(GameObject.Find("PopupCanvas").transform);
                popup.transform.localScale = Vector3.one;
                popup.transform.localPosition = Vector3.zero;
                popup.GetComponent<BuildingTimePopupView>().tileView = specialBuildingMainTile != null ? specialBuildingMainTile : this;
            }
            else
            {
                // Junk takes the tap unless the destroy tool is selected; with destroy, the tap
                // falls through to StartConstruction and its destroy branch.
                JunkView junk = GetComponentInChildren<JunkView>();
                if (junk != null && elementSelector.GetSelectedElement() != GroundElementType.Destroy)
                {
                    junk.HandleClick();
                    return;
                }

                // The tool-use event is logged after StartConstruction returns, whether or not
                // construction actually began.
                if (elementSelector.IsElementSelected())
                {
                    StartConstruction();
                    analytics.LogEvent("Tools_Used", new string[] { "Used", elementSelector.GetSelectedElement().ToString() });
                    return;
                }

                if (elementSelector.IsRewardItemSelected())
                {
                    PlaceRewardItem();
                    analytics.LogEvent("Rewards_Used", new string[] { "Used", string.Empty });
                    return;
                }

                // the user is trying to peek, play a building animation
                if (building != null)
                {
                    building.PlayAnimation(BuildingAnimation.Squeeze);
                }
                else if (specialBuildingMainTile != null)
                {
                    specialBuildingMainTile.building.PlayAnimation(BuildingAnimation.Squeeze);
                }

                // Taps at most 3 seconds apart climb through five sounds. Trace: the very first
                // tap finds tapDate at its default, so tapCount goes from 0 to 1 and plays
                // tap_house2; a tap one second later makes it 2 and plays tap_house3; a tap four
                // seconds after that resets it to 0 and plays tap_house. From a count of 4 upward
                // tap_house5 repeats.
                if (tapDate != default(DateTime) && DateTime.Now.Subtract(tapDate).TotalSeconds > 3)
                {
                    tapCount = 0;
                }
                else
                {
                    tapCount++;
                }
                tapDate = DateTime.Now;

                switch (tapCount)
                {
                    case 0:
                        PlaySound("UI/tap_house");
                        break;
                    case 1:
                        PlaySound("UI/tap_house2");
                        break;
                    case 2:
                        PlaySound("UI/tap_house3");
                        break;
                    case 3:
                        PlaySound("UI/tap_house4");
                        break;
                    default:
                        PlaySound("UI/tap_house5");
                        break;
                }

                // After a peek, either the first ground element is selected or, when an element
                // ran out earlier, the tutorial hand points at lastDepletedObj; with no depleted
                // object and topTownClicked set, neither happens.
                if (elementSelector.lastDepletedObj == null && !TopTownsPopup.topTownClicked)
                    GroundElementMenuView.Instance.SelectFirstElement();
                else if (elementSelector.lastDepletedObj != null)
                    StartCoroutine(ShowTutorialHandForLastDepletedObjectRoutine(elementSelector.lastDepletedObj));

                tappedBuilding = building;
            }
        }

        /// <summary>
        /// Shows the hand only from tutorial 2 on, when no reward tutorial is running and the hand
        /// is not already visible. It points with offset (0, -60), stays five seconds, and is left
        /// visible if a reward tutorial began during the wait.
        /// </summary>
        IEnumerator ShowTutorialHandForLastDepletedObjectRoutine(GameObject obj)
        {
            if (tutorialStateModel.CurrentTutorial >= 2 && !CityViewController.Instance.rewardButtonView.tutorialInProgress && !CityViewController.Instance.tutorialHand.gameObject.activeSelf)
            {
                CityViewController.Instance.tutorialHand.Point(obj, 0, -60);
                CityViewController.Instance.tutorialHand.Show();

                yield return new WaitForSeconds(5);

                if (!CityViewController.Instance.rewardButtonView.tutorialInProgress)
                    CityViewController.Instance.tutorialHand.Hide();
            }
        }

        /// <summary>
        /// Builds a given recipe without a tap. Reward recipes are placed with fromScaffold true
        /// and no countdown; other recipes pass suppressAnimation as loadingScene with delay 0, so
        /// with the default true StartConstruction builds the recipe directly, without countdown,
        /// animation or effect.
        /// </summary>
        public void AddBuilding(Recipe recipe, bool suppressAnimation = true)
        {
            if (recipe.isReward)
            {
                StartCoroutine(PlaceRewardItem(true, recipe, 0));
            }
            else
            {
                StartCoroutine(StartConstruction(suppressAnimation, recipe, false, false, 0, null));
            }
        }

        /// <summary>
        /// Reads groundScript, so it needs Awake to have run. The collider becomes a flat square
        /// with side ChordLength and no height.
        /// </summary>
        public void Initialize(int rowIdx, int colIdx, int upperLeftIdx, int upperRightIdx, int lowerLeftIdx, int lowerRightIdx)
        {
            rowIndex = rowIdx;
            colIndex = colIdx;
            upperLeftIndex = upperLeftIdx;
            upperRightIndex = upperRightIdx;
            lowerLeftIndex = lowerLeftIdx;
            lowerRightIndex = lowerRightIdx;
            _fourIndices = new List<int>() { upperLeftIndex, upperRightIndex, lowerLeftIndex, lowerRightIndex };
            GetComponent<BoxCollider>().size = new Vector3(groundScript.ChordLength, 0, groundScript.ChordLength);
        }
		
        /// <summary>
        /// The dimension should be an odd number, which means the tile itself will be at the center of the returned 2D grid
        /// </summary>
        public List<List<Neighbor>> GetNeighborGrid(int dimension)
        {
            // An even dimension has no centre cell, so the call is refused with null.
            if (dimension % 2 == 0)
            {
                Debug.LogError("GetNeighborGrid() requires odd dimension");
                return null;
            }

            List<List<Neighbor>> neighborGrid = new List<List<Neighbor>>();
            int levelsOut = -1;
            int columnIdx = -1;
            List<List<TileView>> ring = groundScript.tileRingList;

            // The first ring that contains this tile gives levelsOut, and the tile's position in
            // that ring gives columnIdx; a tile found in no ring yields null.
            for (int i = 0; i < ring.Count; i++)
            {
                List<TileView> outerList = ring[i];
                columnIdx = outerList.IndexOf(this);
                if (columnIdx != -1)
                {
                    levelsOut = i;
                    break;
                }
            }

            if (levelsOut == -1 || columnIdx == -1)
            {
                return null;
            }

            // Reads rings levelsOut-2 to levelsOut+2, reusing columnIdx as the position in each
            // ring. Inserting every row and every cell at index 0 reverses both axes: [0][0] comes
            // from ring levelsOut+2 at position columnIdx+2, and [2][2] is this tile.
            for (int row = levelsOut - 2; row <= levelsOut + 2; row++)
            {
                List<Neighbor> rowList = new List<Neighbor>();

                // Rings past either end have no tiles, so they are filled with dimension cells
                // holding a null tile and BAD_RECIPE_ID, which keeps the grid's full shape.
                if (row < 0 || row >= ring.Count)
                {
                    for (int i = 0; i < dimension; i++)
                    {
                        Neighbor neighbor = new Neighbor(null, Recipe.BAD_RECIPE_ID);
                        rowList.Add(neighbor);
                    }
                    neighborGrid.Insert(0, rowList);
                    continue;
                }

                List<TileView> rowListFromTileViewList = ring[row];

                for (int col = columnIdx - 2; col <= columnIdx + 2; col++)
                {
                    // Positions wrap round the ring once in either direction. Example: with 12
                    // tiles and columnIdx 0, columns -2 and -1 read positions 10 and 11; with
                    // columnIdx 11, columns 12 and 13 read positions 0 and 1.
                    int wrappedCol = col;
                    if (wrappedCol < 0)
                    {
                        wrappedCol += rowListFromTileViewList.Count;
                    }
                    if (wrappedCol >= rowListFromTileViewList.Count)
                    {
                        wrappedCol -= rowListFromTileViewList.Count;
                    }

                    TileView tileView = rowListFromTileViewList[wrappedCol];
                    // Occupied tiles carry their building's recipe ID and empty tiles carry
                    // BAD_RECIPE_ID, which is how CheckForSpecialRecipe tells usable cells apart.
                    if (tileView != null && tileView.building != null)
                    {
                        Neighbor neighbor = new Neighbor(tileView, tileView.building.recipe.id);
                        rowList.Insert(0, neighbor);
                    }
                    else
                    {
                        Neighbor neighbor = new Neighbor(tileView, Recipe.BAD_RECIPE_ID);
                        rowList.Insert(0, neighbor);
                    }
                }
                neighborGrid.Insert(0, rowList);
            }

            return neighborGrid;
        }

        /// <summary>
        /// Signals go out while building is still set, so listeners receive the building being
        /// removed. Dropping the queued recipe and zeroing queuedSecondsLeft makes a running
        /// ScaffoldDelayRoutine leave its loop and skip building. The building demolishes over half
        /// a second, but the tile's reference is cleared at once.
        /// </summary>
        public void DestroySingleBuilding()
        {
            PlaySound("UI/remove_item");

            destroyedBuildingSignal.Dispatch(building);
            elementConsumedSignal.Dispatch(GroundElementType.Destroy);

            if (queuedRecipe != null)
            {
                queuedRecipe = null;
                isQueuedRecipeNewlyDiscovered = false;
                isQueuedRecipeSpecial = false;
                queuedSecondsLeft = 0;
            }

            ShowConstructionEffect(BuildingConstructionEffect.Dust, 2, false);

            building.StartDemolition(0.5f, true);

            building = null;
        }

        /// <summary>
        /// Runs from any member of a multi-tile building, the main tile included. It removes the
        /// merged building from the main tile and cancels the main tile's queued recipe as
        /// DestroySingleBuilding does, then restores the ground vertices of the main tile and of
        /// every reserved member, clears their link and baseRecipeID, and repositions each member
        /// tile.
        /// </summary>
        private void DestroyMultiBuilding()
        {
            PlaySound("UI/remove_item");

            destroyedBuildingSignal.Dispatch(specialBuildingMainTile.building);
            elementConsumedSignal.Dispatch(GroundElementType.Destroy);

            if (specialBuildingMainTile.queuedRecipe != null)
            {
                specialBuildingMainTile.queuedRecipe = null;
                specialBuildingMainTile.isQueuedRecipeNewlyDiscovered = false;
                specialBuildingMainTile.isQueuedRecipeSpecial = false;
                specialBuildingMainTile.queuedSecondsLeft = 0;
            }

            ShowConstructionEffect(BuildingConstructionEffect.Dust, 2, false);

            specialBuildingMainTile.building.StartDemolition(0.5f, false);

            specialBuildingMainTile.building = null;

            // Clears baseRecipeID for the tapped tile; the loop below clears it again for every
            // member.
            baseRecipeID = null;
            foreach (int index in specialBuildingMainTile.fourIndices)
            {
                groundScript.ResetVertexForIndex(index, true);
            }

            // The main tile is saved first because it is one of its own reserved members, so the
            // loop nulls its specialBuildingMainTile. foreach reads the list once, so nulling that
            // link during the loop does not stop the iteration.
            TileView mainTileView = specialBuildingMainTile;
            foreach (Neighbor neighbor in specialBuildingMainTile.reservedNeighbors)
            {
                neighbor.tile.ShowConstructionEffect(BuildingConstructionEffect.Dust, 2, false);

                neighbor.tile.specialBuildingMainTile = null;
                neighbor.tile.baseRecipeID = null;
                foreach (int index in neighbor.tile.fourIndices)
                {
                    groundScript.ResetVertexForIndex(index, true);
                }

                groundScript.PositionTile(neighbor.tile);
            }

            mainTileView.reservedNeighbors = null;
        }

        /// <summary>
        /// Handles a tap with a ground element selected: Nothing does nothing, Destroy removes what
        /// is there, junk takes the tap, member tiles of a multi-tile building refuse with the
        /// invalid effect, and otherwise the next recipe is looked up from the current building's
        /// recipe (null on an empty tile) plus the element.
        /// </summary>
        private void StartConstruction()
        {
            GroundElementType selectedElementType = elementSelector.GetSelectedElement();

            if (selectedElementType == GroundElementType.Nothing)
            {
                    return;
            }

            if (selectedElementType == GroundElementType.Destroy)
            {
                // 2nd half of a multi-building, message it to destroy the parent building and all sibling buildings
                if (specialBuildingMainTile != null)
                {
                    DestroyMultiBuilding();
                }
                // first half or a single-tile building, destroy it
                else if (building != null)
                {
                    // Destroying a building from group Junk1 first grants happiness from the
                    // config key HappinessAmountJunk; at the default of 1, the whole part gives
                    // one happiness object.
                    if (building.recipe != null && building.recipe.group == Recipe.RecipeGroup.Junk1)
                    {
                        float amount = generalParameterConfigModel.GetFloat("HappinessAmountJunk", 1);
                        AddPartialHappiness(amount);
                    }

                    DestroySingleBuilding();
                }
                else
                {
                    Debug.Log("No building on tile.");
                }
                return;
            }

            JunkView junk = GetComponentInChildren<JunkView>();
            if (junk != null)
            {
                junk.HandleClick();
                return;
            }

            // Invalid effect is only for second halves of multi-tile buildings. For first halves, defer to the recipe manager to see if they are valid
            if (specialBuildingMainTile != null)
            {
                ShowInvalidEffect();
                return;
            }

            Recipe oldRecipe = null;
            if (building != null)
            {
                oldRecipe = building.recipe;
            }

            Recipe newRecipe = recipeManager.RecipeForRecipePlusElement(oldRecipe, selectedElementType, false);
            if (newRecipe == null)
            {
                Debug.Log("No recipe found. Can't build.");
                ShowInvalidEffect();
                return;
            }

            // The sound depends only on the element; Candy picks one of two sounds at random,
            // since Random.Range with integer bounds never returns the upper bound 2.
            if (selectedElementType == GroundElementType.Candy)
            {
                PlaySound(UnityEngine.Random.Range(0, 2) == 0 ? "UI/flower_build_1" : "UI/flower_build_2");
            }
            else if (selectedElementType == GroundElementType.SourStrip)
            {
                PlaySound("UI/road_build");
            }
            else if (selectedElementType == GroundElementType.PinkJuice)
            {
                PlaySound("UI/water_build");
            }
            else
            {
                PlaySound("UI/house_build");
            }

            // Discovery is checked now, before the coroutine runs, because the coroutine marks the
            // recipe of a finished building as discovered.
            bool newlyDiscovered = !recipeManager.IsRecipeDiscovered(newRecipe);
            StartCoroutine(StartConstruction(false, newRecipe, newlyDiscovered, false, 0, null));
        }

        /// <summary>
        /// Resumes an unfinished countdown from queuedSecondsLeft on a tile whose queued fields are
        /// already set. For a building recipe it passes loadingScene true with the remaining delay,
        /// and since that delay is above zero StartConstruction still queues the recipe again and
        /// shows recipe "300" with a countdown effect.
        /// </summary>
        public void RestartScaffoldDelay()
        {
            if (queuedRecipe != null)
            {
                if (queuedRecipe.isReward)
                {
                    StartCoroutine(PlaceRewardItem(false, queuedRecipe, queuedSecondsLeft));
                }
                else
                {
                    StartCoroutine(StartConstruction(true, queuedRecipe, isQueuedRecipeNewlyDiscovered, isQueuedRecipeSpecial, queuedSecondsLeft, null));
                }
            }
        }

        /// <summary>
        /// Holds the real recipe in the queued fields and counts queuedSecondsLeft down by frame
        /// time. When the wait ends with a recipe still queued, a reward is placed directly or the
        /// building is built with delay 0; a given scaffoldNeighbor lets StartConstruction reuse
        /// that block instead of searching again.
        /// </summary>
        IEnumerator ScaffoldDelayRoutine(Recipe newRecipe, bool newlyDiscovered, bool alreadySpecial, float scaffoldDelay, SpecialNeighbor scaffoldNeighbor)
        {
            queuedRecipe = newRecipe;
            isQueuedRecipeNewlyDiscovered = newlyDiscovered;
            isQueuedRecipeSpecial = alreadySpecial;
            queuedSecondsLeft = scaffoldDelay;

            while (queuedSecondsLeft > 0)
            {
                // Example: a 10-second delay at 60 frames per second ends after about 600 frames;
                // anything that sets queuedSecondsLeft to zero or below ends it on the next frame.
                queuedSecondsLeft -= Time.deltaTime;
                yield return null;
            }

            if (queuedRecipe != null)
            {
                if (queuedRecipe.isReward)
                {
                    StartCoroutine(PlaceRewardItem(true, queuedRecipe, 0));
                }
                else
                {
                    StartCoroutine(StartConstruction(false, queuedRecipe, isQueuedRecipeNewlyDiscovered, isQueuedRecipeSpecial, 0, scaffoldNeighbor));
                }
            }
            yield return null; // the new building replaces the scaffold a frame later: until then the queue is what is saved
            queuedRecipe = null;
        }

        /// <summary>
        /// Builds newRecipe on this tile, then either merges a matching block into a multi-tile
        /// building or finishes a single-tile building. Animations, effects, happiness and the
        /// constructed and discovered updates happen only when the scene is not loading.
        /// </summary>
        IEnumerator StartConstruction(bool loadingScene, Recipe newRecipe, bool newlyDiscovered, bool alreadySpecial, float scaffoldDelay, SpecialNeighbor scaffoldNeighbor)
        {
            yield return null; // Wait until next frame to allow recipe manager to add new recipe to model

            BuildingView oldBuilding = building;
            BuildingView newBuilding = null;

            // Example: a tap with a recipe of buildSeconds 20 on an empty tile queues that recipe
            // for 20 seconds and builds recipe "300" now. While loading with no remaining delay,
            // the recipe is built directly. An existing building in group Scaffolds1 or without a
            // recipe is not queued again.
            if (!alreadySpecial && newRecipe != null && newRecipe.group != Recipe.RecipeGroup.Junk1) // only junk yields instant special recipes
            {
                // Don't under any circumstances rescaffold a tile that is already scaffolded.
                if (!loadingScene || scaffoldDelay > 0)
                {
                    if (oldBuilding == null || (oldBuilding.recipe != null && oldBuilding.recipe.group != Recipe.RecipeGroup.Scaffolds1))
                    {
                        scaffoldDelay = scaffoldDelay > 0 ? scaffoldDelay : newRecipe.buildSeconds;
                        StartCoroutine(ScaffoldDelayRoutine(newRecipe, newlyDiscovered, false, scaffoldDelay, null));
                        newlyDiscovered = false;
                        newRecipe = recipeManager.RecipeForRecipeID("300", false);
                    }
                }
            }

            // With scaffoldNeighbor given, no single building is created and the block found
            // before the countdown is reused. Otherwise the new building goes to the tile's local
            // origin before the search, so GetNeighborGrid already reads its recipe.
            SpecialNeighbor specialNeighbor = null;
            if (scaffoldNeighbor != null)
            {
                specialNeighbor = scaffoldNeighbor;
            }
            else
            {
                newBuilding = BuildingView.Create(newRecipe, this);
                if (newBuilding == null)
                {
                    ShowInvalidEffect();
                    yield break;
                }

                PositionBuilding(newBuilding);

                specialNeighbor = CheckForSpecialRecipe(loadingScene);
            }

            int neighborCount = 0;
            if (specialNeighbor != null)
            {
                Vector3 centerPos = specialNeighbor.GetCenterPosition();

                // Tell each neighbor that they are no longer their own tile, and kill their existing building and plot its height on a sine wave
                foreach (Neighbor neighbor in specialNeighbor.neighbors)
                {
                    neighbor.tile.specialBuildingMainTile = this;

                    // A neighbor is not null but it may not have a building, e.g. grass with a pink juice.
                    if (neighbor.building == null)
                    {
                        continue;
                    }

                    // Member tiles that held a building all get the Euler angles the ground gives
                    // for the block centre's x and y, so they share one orientation.
                    neighbor.tile.transform.eulerAngles = groundScript.GetEulerForPosition(centerPos.x, centerPos.y);

                    // As soon as the neighbor tiles know they are a neighbor of the main tile, their build recipe has been used
                    // so neighbor.recipeID is no longer valid
                    if (neighbor != specialNeighbor.unusedNeighbor)
                    {
                        neighbor.tile.baseRecipeID = neighbor.recipeID;
                    }
                    neighbor.building.StartDemolition(0, true);
                    neighborCount++;
                }

                // If this is a scaffold for a queued building, don't create the queued building
                if (scaffoldNeighbor != null || (loadingScene && scaffoldDelay <= 0))
                {
                    newBuilding = BuildingView.Create(specialNeighbor.recipe, this);
                }
                else
                {
                    // Without a block from a finished countdown, the delay passed in or the
                    // special recipe's buildSeconds sets the countdown, and the block is handed to
                    // ScaffoldDelayRoutine so the later call can reuse it.
                    scaffoldDelay = scaffoldDelay > 0 ? scaffoldDelay : specialNeighbor.recipe.buildSeconds;
                    StartCoroutine(ScaffoldDelayRoutine(newRecipe, newlyDiscovered, true, scaffoldDelay, specialNeighbor));
                    newlyDiscovered = false;
                    newBuilding = BuildingView.Create(recipeManager.RecipeForRecipeID("300", false), this);
                }

                // PositionBuilding also makes the new building this tile's building, placed at the
                // block centre in world space instead of at the tile origin.
                PositionBuilding(newBuilding, centerPos, false);

                bool success = building.StartConstruction(0);
                if (success)
                {
                    if (oldBuilding != null)
                    {
                        oldBuilding.StartDemolition(0, true);
                    }

                    // Plot the z-offset of the vertex on a curve and restore the original z
                    Vector3 centerAtOrigin = centerPos - new Vector3(0, 0, centerPos.z);
                    // The plane passes through the centre with its z removed and has the centre's
                    // direction as normal. Each member vertex, also without z, moves along its own
                    // direction toward the origin by its distance to that plane divided by the
                    // cosine of half the chord angle, then gets its z back, which moves the
                    // block's vertices toward that plane.
                    Plane planeAtOrigin = new Plane(centerAtOrigin.normalized, centerAtOrigin);
                    foreach (Neighbor neighbor in specialNeighbor.neighbors)
                    {
                        if (neighbor.building == null)
                        {
                            continue;
                        }

                        for (int i = 0; i < 4; i++)
                        {
                            float zOffset = groundScript.GetCurrentVertexForIndex(neighbor.tile.fourIndices[i]).z;
                            Vector3 vertexAtOrigin = groundScript.GetCurrentVertexForIndex(neighbor.tile.fourIndices[i]) - new Vector3(0, 0, zOffset);

                            float mOffset = planeAtOrigin.GetDistanceToPoint(vertexAtOrigin) / Mathf.Cos(groundScript.Sizing.ChordAngle / 2);
                            groundScript.SetCurrentVertexForIndex(neighbor.tile.fourIndices[i], (vertexAtOrigin.normalized * (vertexAtOrigin.magnitude - mOffset)) + new Vector3(0, 0, zOffset), false);
                        }
                    }

                    // Outside loading, every member tile is lowered, including tiles without a
                    // building, and the celebration waits for the ground animation.
                    if (!loadingScene)
                    {
                        foreach (Neighbor neighbor in specialNeighbor.neighbors)
                        {
                            groundScript.LowerTile(neighbor.tile);

                        }

                        yield return new WaitForSeconds(0.75f); // The ground animations take .75 seconds

                        if (newlyDiscovered)
                        {
                            building.LaunchFireworks();
                            StartCoroutine(FocusTileRoutine());
                        }

                        AddNewBuildingHappiness(building);
                    }

                    // Only the entry for this tile shows an effect: a countdown dust effect at the
                    // merged building's position while a delay runs, or the special recipe's own
                    // effect for two seconds otherwise.
                    foreach (Neighbor neighbor in specialNeighbor.neighbors)
                    {
                        if (neighbor.tile != null && neighbor.tile == this)
                        {
                            if (scaffoldDelay > 0)
                            {
                                neighbor.tile.ShowConstructionEffect(BuildingConstructionEffect.Dust, scaffoldDelay, true, newBuilding.transform.position);
                            }
                            else if (!loadingScene)
                            {
                                neighbor.tile.ShowConstructionEffect(specialNeighbor.recipe.constructionEffect, 2.0f, false);
                            }
                        }
                    }

                    // Do not do at RestartScaffoldDelay since it will result in double click
                    reservedNeighbors = new List<Neighbor>(specialNeighbor.neighbors);

                    // newBuildingSignal goes out for any building; the constructed signal and
                    // discovery are skipped while loading and for group Scaffolds1.
                    newBuildingSignal.Dispatch(building);

                    if (!loadingScene && building.recipe.group != Recipe.RecipeGroup.Scaffolds1)
                    {
                        constructedBuildingSignal.Dispatch(building);
                    }

                    if (!loadingScene && building.recipe.group != Recipe.RecipeGroup.Scaffolds1)
                    {
                        recipeManager.MarkRecipeAsDiscovered(building.recipe);
                    }
                }
            }
            else // single
            {
                // Both the new building's start and the old building's demolition use animDelay.
                // Loading forces 0; otherwise, for example, Scale gives 0.65, ScaleNoDelay 0.5 and
                // NoneWithDelay 2, while Pop gives 0 and shortens the effect from two seconds to
                // one. A type not listed keeps 0.75.
                float animDelay = 0.75f;
				float effectDuration = 2f;
                if (loadingScene)
                {
                    animDelay = 0;
                }
                else if (newRecipe.tileAnimation == TileAnimation.None)
                {
                    animDelay = 0;
                }
                else if (newRecipe.tileAnimation == TileAnimation.NoneWithDelay)
                {
                    animDelay = 2f;
                }
                else if (newRecipe.tileAnimation == TileAnimation.Lower)
                {
                    animDelay = 0.75f;
                }
                else if (newRecipe.tileAnimation == TileAnimation.Fade)
                {
                    animDelay = 0.75f;
                }
                else if (newRecipe.tileAnimation == TileAnimation.Scale)
                {
                    animDelay = 0.65f;
                }
                else if(newRecipe.tileAnimation == TileAnimation.ScaleNoDelay)
                {
                    animDelay = 0.5f;
                }
                else if (newRecipe.tileAnimation == TileAnimation.Pop)
                {
                    animDelay = 0f;
					effectDuration = 1f;
                }

                bool success = building.StartConstruction(animDelay);

                if (success)
                {
                    if (oldBuilding != null)
                    {
                        oldBuilding.StartDemolition(animDelay, false);
                    }

                    // The selected element is reported as consumed here only when the new building
                    // is in group Scaffolds1; a building from any other group does not report it.
                    if (!loadingScene)
                    {
                        if (newBuilding.recipe.group == Recipe.RecipeGroup.Scaffolds1)
                        {
                            elementConsumedSignal.Dispatch(elementSelector.GetSelectedElement());
                        }

                        // Lower waits for the ground animation before going on; the other types
                        // only start a building animation and continue at once.
                        if (newRecipe.tileAnimation == TileAnimation.Lower)
                        {
                            groundScript.LowerTile(this);
                            yield return new WaitForSeconds(0.75f); // The ground animations take .75 seconds

                            // If the user selected destroy tool in the middle of the construction sequence, then the building will have been
                            // nulled out prior to this point and trying to play an animation will throw a null exception, so just return instead.
                            if (building == null)
                            {
                                yield break;
                            }
                        }
                        else if (newRecipe.tileAnimation == TileAnimation.Fade)
                        {
                            building.PlayAnimation(BuildingAnimation.FadeIn);
                        }
                        else if (newRecipe.tileAnimation == TileAnimation.Scale)
                        {
                            building.PlayAnimation(BuildingAnimation.ScaleIn);
                        }
                        else if (newRecipe.tileAnimation == TileAnimation.ScaleNoDelay)
                        {
                            building.PlayAnimation(BuildingAnimation.ScaleInNoDelay);
                        }
                        else if (newRecipe.tileAnimation == TileAnimation.Pop)
                        {
                            building.PlayAnimation(BuildingAnimation.Pop);
                        }

                        if (newlyDiscovered)
                        {
                            building.LaunchFireworks();
                            StartCoroutine(FocusTileRoutine());
                        }

                        AddNewBuildingHappiness(building);
                    }

                    // A running delay shows a dust effect whose countdown lasts until
                    // queuedSecondsLeft runs out; without a delay, a non-loading build shows the
                    // recipe's effect for effectDuration.
                    if (scaffoldDelay > 0)
                    {
                        ShowConstructionEffect(BuildingConstructionEffect.Dust, scaffoldDelay, true);
                    }
                    else if (!loadingScene)
                    {
                        ShowConstructionEffect(newRecipe.constructionEffect, effectDuration);
                    }

                    // This is used to keep track of how many duplicates of buildings the player has on city
                    newBuildingSignal.Dispatch(building);

                    // Do not mark scaffolded buildings as discovered, and do not increment their count, since we don't want to reset the counter to 0 when taking out a scaffold
                    if (!loadingScene && building.recipe.group != Recipe.RecipeGroup.Scaffolds1)
                    {
                        constructedBuildingSignal.Dispatch(building);
                    }

                    if (!loadingScene && building.recipe.group != Recipe.RecipeGroup.Scaffolds1)
                    {
                        recipeManager.MarkRecipeAsDiscovered(building.recipe);
                    }
                }
                else
                {
                    // On failure the new building object is destroyed and the previous one becomes
                    // this tile's building again.
                    ShowInvalidEffect();
                    GameObject.Destroy(building.gameObject);
                    building = oldBuilding;
                }
            }
        }

        /// <summary>
        /// Places a building at the tile's local origin.
        /// </summary>
        private void PositionBuilding(BuildingView building)
        {
            PositionBuilding(building, Vector3.zero, true);
        }

        /// <summary>
        /// Besides placing, this assigns the tile's building field, so calling it is what makes a
        /// building current; the scale is copied from the ground so buildings match its size.
        /// </summary>
        private void PositionBuilding(BuildingView building, Vector3 pos, bool usingLocalCoordinates = false)
        {
            this.building = building;
            building.transform.SetParent(buildingRootTransform.transform, false);
            if (usingLocalCoordinates)
            {
                building.transform.localPosition = pos;
            }
            else
            {
                building.transform.position = pos;
            }
            building.transform.localScale = Ground.Instance.Scale;
        }

        // This is for consumable one-time boosts like the sacks, bomb, cement mixer
        private void PlaceRewardItem()
        {
            // A reward needs an empty tile outside any multi-tile building. The countdown is 6
            // seconds while RewardsReceived is 0 and the recipe's buildSeconds afterwards, and the
            // reward is reported as consumed as soon as the countdown starts.
            if (elementSelector.GetSelectedRewardItem() == RewardItemType.Nothing)
            {
                return;
            }

            if (building != null || specialBuildingMainTile != null)
            {
                ShowInvalidEffect();
                return;
            }

            Recipe newRecipe = recipeManager.RecipeForRewardItemType(elementSelector.GetSelectedRewardItem());
            if (newRecipe == null)
            {
                Debug.Log("No recipe found. Can't build.");
                ShowInvalidEffect();
                return;
            }

            StartCoroutine(PlaceRewardItem(false, newRecipe, rewardTimeStateModel.RewardsReceived == 0 ? 6f : newRecipe.buildSeconds));
            rewardConsumedSignal.Dispatch(newRecipe.rewardItemType);
        }

        /// <summary>
        /// Unless called from a finished countdown, queues the reward recipe and builds recipe
        /// "300" now. Either way the building starts after 0.75 seconds with a dust effect,
        /// counting down when the new building is in group Scaffolds1 and lasting two seconds
        /// otherwise, and the tile is lowered.
        /// </summary>
        IEnumerator PlaceRewardItem(bool fromScaffold, Recipe newRecipe, float scaffoldDelay)
        {
            if (!fromScaffold)
            {
                StartCoroutine(ScaffoldDelayRoutine(newRecipe, false, false, scaffoldDelay, null));
                newRecipe = recipeManager.RecipeForRecipeID("300", false);
            }

            BuildingView oldBuilding = building;
            BuildingView newBuilding = BuildingView.Create(newRecipe, this);
            if (newBuilding == null)
            {
                yield break;
            }

            PositionBuilding(newBuilding);

            float animDelay = 0.75f;
            bool success = building.StartConstruction(animDelay);
            if (success)
            {
                if (oldBuilding != null)
                {
                    oldBuilding.StartDemolition(animDelay, false);
                }

                // SFX
                PlaySound("UI/house_build");

                // We don't know if it's a scaffold called from launch or queued recipe, or it's a building call from queued recipe
                if (newRecipe.group == Recipe.RecipeGroup.Scaffolds1)
                {
                    ShowConstructionEffect(BuildingConstructionEffect.Dust, scaffoldDelay, true);
                }
                else
                {
                    ShowConstructionEffect(BuildingConstructionEffect.Dust, 2);
                }

                groundScript.LowerTile(this);
                yield return new WaitForSeconds(animDelay);

                // The destroy tool may have nulled out the building during the wait.
                if (building == null)
                {
                    yield break;
                }
            }
            else
            {
                ShowInvalidEffect();
                GameObject.Destroy(building.gameObject);
                building = oldBuilding;
                yield break;
            }

            // There is no loading check here, so the constructed signal and discovery apply to any
            // reward building outside group Scaffolds1 that survives the wait.
            newBuildingSignal.Dispatch(building);

            if (building.recipe.group != Recipe.RecipeGroup.Scaffolds1)
            {
                constructedBuildingSignal.Dispatch(building);
            }

            if (building.recipe.group != Recipe.RecipeGroup.Scaffolds1)
            {
                recipeManager.MarkRecipeAsDiscovered(building.recipe);
            }
        }

        /// <summary>
        /// Tries the candidate blocks in the order GetPossibleNeighborGrids returns them and stops
        /// at the first whose recipes make a special recipe, so 2x2 blocks are checked before 2x3
        /// ones. A cell counts only if it has a recipe ID and its tile is not already linked to a
        /// main tile; the ID is tested first, which keeps null out-of-range tiles from being
        /// dereferenced.
        /// </summary>
        private SpecialNeighbor CheckForSpecialRecipe(bool loadingScene = false)
        {
            List<List<Neighbor>> possibleNeighborGrids = GetPossibleNeighborGrids();

            SpecialNeighbor validSpecialNeighbor = null;

            foreach (List<Neighbor> neighborGrid in possibleNeighborGrids)
            {
                List<Neighbor> validNeighbors = new List<Neighbor>();
                List<Recipe> recipes = new List<Recipe>();

                foreach (Neighbor neighbor in neighborGrid)
                {
                    if (neighbor != null && neighbor.recipeID != Recipe.BAD_RECIPE_ID && neighbor.tile.specialBuildingMainTile == null)
                    {
                        validNeighbors.Add(neighbor);
                        recipes.Add(neighbor.building.recipe);
                    }
                }

                // A 2x2 block needs all four cells and a 2x3 block at least five. Example: a 2x3
                // block with one empty or out-of-range cell has five valid cells and is checked as
                // a set of five.
                if ((neighborGrid.Count == 4 && validNeighbors.Count < 4) ||
                    (neighborGrid.Count == 6 && validNeighbors.Count < 5))
                {
                    continue;
                }

                Recipe specialRecipe = null;
                Neighbor removedNeighbor = null;
                if (neighborGrid.Count == 4)
                {
                    specialRecipe = recipeManager.RecipeForSetOfRecipes(recipes, !loadingScene);
                }
                else if (neighborGrid.Count == 6)
                {
                    // the unused ('doritos') neighbor is allowed to be null (i.e. burrito), so we check for it first.
                    // If we fail to find a recipe, we test for special recipes using 5-of-6 combinations
                    if (validNeighbors.Count < 6)
                    {
                        specialRecipe = recipeManager.RecipeForSetOfRecipes(recipes, !loadingScene);
                    }
                    else
                    {
                        // With all six valid, each cell is removed in turn and the remaining five
                        // are tried; a failed cell is put back at the same index before the next
                        // is removed. The first cell whose removal gives a recipe becomes
                        // unusedNeighbor, and its tile is later given no baseRecipeID.
                        for (int i = 0; i < 6; i++)
                        {
                            Neighbor removedNeighborConsiderationCandidate = validNeighbors[i];
                            validNeighbors.RemoveAt(i);
                            recipes.RemoveAt(i);
                            specialRecipe = recipeManager.RecipeForSetOfRecipes(recipes, !loadingScene);
                            if (specialRecipe != null)
                            {
                                removedNeighbor = removedNeighborConsiderationCandidate;
                                break;
                            }
                            validNeighbors.Insert(i, removedNeighborConsiderationCandidate);
                            recipes.Insert(i, removedNeighborConsiderationCandidate.building.recipe);
                        }
                    }
                }

                if (specialRecipe != null)
                {
                    // With five valid cells, or a 2x2 block, unusedNeighbor stays null.
                    validSpecialNeighbor = new SpecialNeighbor(neighborGrid, specialRecipe);
                    validSpecialNeighbor.unusedNeighbor = removedNeighbor;
                    break;
                }
            }

            return validSpecialNeighbor;
        }

        /// <summary>
        /// Cuts the candidate blocks from the reversed five-by-five grid. All ten blocks contain
        /// cell [2][2], this tile, and only rows 1 to 3 are used, so rings two steps away never
        /// take part.
        /// </summary>
        private List<List<Neighbor>> GetPossibleNeighborGrids()
        {
            List<List<Neighbor>> possibleNeighborGrids = new List<List<Neighbor>>();

            List<List<Neighbor>> fiveByFiveGrid = GetNeighborGrid(5);
            // A tile in no ring gives no candidates, and CheckForSpecialRecipe then returns null.
            if (fiveByFiveGrid == null || fiveByFiveGrid.Count < 5)
            {
                return possibleNeighborGrids;
            }

            // The four 2x2 grids that form the minimum 4 for a special recipe
            List<Neighbor> grid2x2_1 = new List<Neighbor> { fiveByFiveGrid[1][1], fiveByFiveGrid[1][2], fiveByFiveGrid[2][1], fiveByFiveGrid[2][2] };
            List<Neighbor> grid2x2_2 = new List<Neighbor> { fiveByFiveGrid[1][2], fiveByFiveGrid[1][3], fiveByFiveGrid[2][2], fiveByFiveGrid[2][3] };
            List<Neighbor> grid2x2_3 = new List<Neighbor> { fiveByFiveGrid[2][1], fiveByFiveGrid[2][2], fiveByFiveGrid[3][1], fiveByFiveGrid[3][2] };
            List<Neighbor> grid2x2_4 = new List<Neighbor> { fiveByFiveGrid[2][2], fiveByFiveGrid[2][3], fiveByFiveGrid[3][2], fiveByFiveGrid[3][3] };
            possibleNeighborGrids.Add(grid2x2_1);
            possibleNeighborGrids.Add(grid2x2_2);
            possibleNeighborGrids.Add(grid2x2_3);
            possibleNeighborGrids.Add(grid2x2_4);

            // The six different 2x3 grids that extend the 2x2 grids, allowing for the creation of special burritos, which has a "null" neighbor tile
            List<Neighbor> grid3x2_1 = new List<Neighbor> { fiveByFiveGrid[1][0], fiveByFiveGrid[1][1], fiveByFiveGrid[1][2], fiveByFiveGrid[2][0], fiveByFiveGrid[2][1], fiveByFiveGrid[2][2] };
            List<Neighbor> grid3x2_2 = new List<Neighbor> { fiveByFiveGrid[1][1], fiveByFiveGrid[1][2], fiveByFiveGrid[1][3], fiveByFiveGrid[2][1], fiveByFiveGrid[2][2], fiveByFiveGrid[2][3] };
            List<Neighbor> grid3x2_3 = new List<Neighbor> { fiveByFiveGrid[1][2], fiveByFiveGrid[1][3], fiveByFiveGrid[1][4], fiveByFiveGrid[2][2], fiveByFiveGrid[2][3], fiveByFiveGrid[2][4] };
            List<Neighbor> grid3x2_4 = new List<Neighbor> { fiveByFiveGrid[2][0], fiveByFiveGrid[2][1], fiveByFiveGrid[2][2], fiveByFiveGrid[3][0], fiveByFiveGrid[3][1], fiveByFiveGrid[3][2] };
            List<Neighbor> grid3x2_5 = new List<Neighbor> { fiveByFiveGrid[2][1], fiveByFiveGrid[2][2], fiveByFiveGrid[2][3], fiveByFiveGrid[3][1], fiveByFiveGrid[3][2], fiveByFiveGrid[3][3] };
            List<Neighbor> grid3x2_6 = new List<Neighbor> { fiveByFiveGrid[2][2], fiveByFiveGrid[2][3], fiveByFiveGrid[2][4], fiveByFiveGrid[3][2], fiveByFiveGrid[3][3], fiveByFiveGrid[3][4] };
            possibleNeighborGrids.Add(grid3x2_1);
            possibleNeighborGrids.Add(grid3x2_2);
            possibleNeighborGrids.Add(grid3x2_3);
            possibleNeighborGrids.Add(grid3x2_4);
            possibleNeighborGrids.Add(grid3x2_5);
            possibleNeighborGrids.Add(grid3x2_6);

            return possibleNeighborGrids;
        }

        /// <summary>
        /// Destroys a child of this tile named constructionEffect if there is one, then starts a
        /// new effect unless the type is None. A worldPos equal to the default (0,0,0) places the
        /// effect at the building root's local origin instead of in world space.
        /// </summary>
        private void ShowConstructionEffect(BuildingConstructionEffect constructionType, float effectDuration = 2.0f, bool isScaffold = false, Vector3 worldPos = default(Vector3))
        {
            DestroyChildGameObject("constructionEffect");

            if (constructionType == BuildingConstructionEffect.None)
            {
                return;
            }

            StartCoroutine(ShowConstructionEffectCoroutine(constructionType, effectDuration, isScaffold, worldPos));
        }

        private IEnumerator ShowConstructionEffectCoroutine(BuildingConstructionEffect constructionType, float effectDuration, bool isScaffold, Vector3 worldPos)
        {
            string prefabPath = string.Empty;
            if (constructionType == BuildingConstructionEffect.Wet)
            {
                prefabPath = CONSTRUCTION_EFFECT_WET_PREFAB_PATH;
            }
            else if (constructionType == BuildingConstructionEffect.Road)
            {
                prefabPath = CONSTRUCTION_EFFECT_ROAD_PREFAB_PATH;
            }
            else
            {
                prefabPath = CONSTRUCTION_EFFECT_DUST_PREFAB_PATH;
            }

            // A missing prefab or a failed instantiate ends the coroutine without touching
            // inConstruction.
            GameObject constructionEffectPrefab = Resources.Load(prefabPath) as GameObject;

            if (constructionEffectPrefab == null)
            {
                yield break;
            }

            GameObject constructionEffectObj = GameObject.Instantiate(constructionEffectPrefab);
            if (constructionEffectObj == null)
            {
                yield break;
            }
            inConstruction = true;
            
            constructionEffectObj.name               = "constructionEffect";
            constructionEffectObj.transform.parent   = buildingRootTransform;
            constructionEffectObj.transform.up       = transform.up;
            constructionEffectObj.transform.localScale = Vector3.one;
            if (worldPos == default(Vector3))
            {
                constructionEffectObj.transform.localPosition = Vector3.zero;
            }
            else
            {
                constructionEffectObj.transform.position = worldPos;
            }

            ConstructionEffect constructionEffectScript = constructionEffectObj.GetComponentInChildren<ConstructionEffect>();
            if (constructionEffectScript != null)
            {
                constructionEffectScript.durationTotal = effectDuration;
                constructionEffectScript.tileView      = this;
                // A scaffold effect shows a countdown and lives while queuedSecondsLeft stays
                // above zero; other effects live for effectDuration seconds.
                if (isScaffold)
                {
                    constructionEffectScript.EnableCountdown();
                }
            }

            if (isScaffold)
            {
                while (queuedSecondsLeft > 0)
                {
                    yield return null;
                }
            }
            else
            {
                yield return new WaitForSeconds(effectDuration);
            }

            // A scaffold started meanwhile keeps the flag until its countdown ends.
            if (queuedSecondsLeft <= 0)
            {
                inConstruction = false;
            }

            GameObject.Destroy(constructionEffectObj);
        }

        public void ShowInvalidEffect()
        {
            PlaySound("UI/fail (impossible move)");

            DestroyChildGameObject("invalidParticle");
            StartCoroutine(ShowInvalidSignCoroutine());
        }

        private IEnumerator ShowInvalidSignCoroutine()
        {
            // The shake goes to the merged building when the tile is a member of a multi-tile
            // building, else to the tile's own building if it has one.
            if (specialBuildingMainTile != null)
            {
                specialBuildingMainTile.building.PlayAnimation(BuildingAnimation.Shake);
            }
            else if (building != null)
            {
                building.PlayAnimation(BuildingAnimation.Shake);
            }

            GameObject invalidParticlePrefab = Resources.Load(INVALID_PARTICLE_PREFAB_PATH) as GameObject;

            if (invalidParticlePrefab == null)
            {
                yield break;
            }

            GameObject invalidParticle = GameObject.Instantiate(invalidParticlePrefab);
            if (invalidParticle == null)
            {
                yield break;
            }
            // inConstruction is raised for the half second the particle shows and lowered
            // afterwards unless a countdown is still running.
            inConstruction = true;
            
            invalidParticle.name                             = "invalidParticle";
            invalidParticle.gameObject.transform.parent      = transform;
            invalidParticle.gameObject.transform.localScale  = Vector3.one;
            invalidParticle.gameObject.transform.localPosition = Vector3.zero;

            yield return new WaitForSeconds(0.5f);
            GameObject.Destroy(invalidParticle);

            if (queuedSecondsLeft <= 0)
            {
                inConstruction = false;
            }
        }

        /// <summary>
        /// Creates at most one highlight, as a child lifted 0.003 along the tile's local y so it
        /// sits just above the tile.
        /// </summary>
        public void Highlight()
        {
            if (highlight == null)
            {
                highlight = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/Shared/TileHighlight"));
                highlight.transform.SetParent(gameObject.transform);
                highlight.transform.localEulerAngles = Vector3.zero;
                highlight.transform.localPosition = new Vector3(0, 0.003f, 0);

            }
        }

        public void Unhighlight()
        {
            if (highlight != null)
            {
                GameObject.Destroy(highlight);
                highlight = null;
            }
        }

        public bool IsHighlighted()
        {
            return highlight != null;
        }

        /// <summary>
        /// Destroys the direct child with the given name, if transform.FindChild finds one.
        /// </summary>
        private void DestroyChildGameObject(string name)
        {
            Transform t = transform.FindChild(name);
            if (t != null)
            {
                GameObject.Destroy(t.gameObject);
            }
        }

        public bool InConstruction()
        {
            return inConstruction;
        }

        /// <summary>
        /// Wraps the single path in a list and plays it on the Main layer, passing false as the
        /// last argument.
        /// </summary>
        private void PlaySound(string path)
        {
            List<string> soundlist = new List<string>();
            soundlist.Add(path);
            soundManager.PlaySound(soundlist, SoundLayer.Main, false);
        }

        /// <summary>
        /// Adds happiness only when the building has a recipe and the happiness meter is active.
        /// The amount comes from the config list HappinessAmountNewBuilding indexed by group,
        /// Group1 reading entry 0 through Group5 reading entry 4, so with the default list a Group3
        /// building gives 0.6; other groups give nothing. The happiness goes to the building's
        /// parentTile.
        /// </summary>
        private void AddNewBuildingHappiness(BuildingView bv)
        {
            if (bv.recipe == null || !(CityViewController.Instance.rewardButtonView.happinessMeterObj.activeInHierarchy))
            {
                return;
            }
            float amount = 0.0f;
            string amountsJson = generalParameterConfigModel.GetString("HappinessAmountNewBuilding", "[0.2, 0.4, 0.6, 0.8, 1.0]");
            IList amounts = Json.Deserialize(amountsJson) as IList;

            Recipe.RecipeGroup group = bv.recipe.group;
            if (group == Recipe.RecipeGroup.Group1)
            {
                amount = Convert.ToSingle(amounts[0]);
            }
            else if (group == Recipe.RecipeGroup.Group2)
            {
                amount = Convert.ToSingle(amounts[1]);

            }
            else if (group == Recipe.RecipeGroup.Group3)
            {
                amount = Convert.ToSingle(amounts[2]);

            }
            else if (group == Recipe.RecipeGroup.Group4)
            {
                amount = Convert.ToSingle(amounts[3]);

            }
            else if (group == Recipe.RecipeGroup.Group5)
            {
                amount = Convert.ToSingle(amounts[4]);

            }
            else
            {
                return;
            }
            bv.parentTile.AddPartialHappiness(amount);
        }

        /// <summary>
        /// Splits amount into a whole part and a fraction; the fraction goes to the reward button's
        /// meter, and when that returns true one more whole unit is added. Example: 2.4 gives i = 2
        /// and fraction 0.4; if the meter reports true, i becomes 3 and the loop starts three
        /// coroutines, each spawning one happiness object.
        /// </summary>
        public void AddPartialHappiness(float amount)
        {
            int i = Mathf.FloorToInt(amount);
            float fraction =  amount - i;
            if (CityViewController.Instance.rewardButtonView.AddPartialHappiness(fraction))
            {
                i++;
            }
            while (--i >= 0)
            {
                StartCoroutine(AddRandomHappinessRoutine());
            }
        }

        /// <summary>
        /// Waits one frame, then spawns one happiness object as a child, keeping the prefab's local
        /// position, rotation and scale.
        /// </summary>
        IEnumerator AddRandomHappinessRoutine()
        {
            yield return null;

            GameObject happinessObj = GameObject.Instantiate(happinessPrefab);
            happinessObj.transform.SetParent(transform, false);
        }

        /// <summary>
        /// Unless forced, does nothing before tutorial 2. Over two seconds it turns the
        /// controller's currentRotation from its starting value toward this tile's local Euler
        /// angles with t = duration / 2, so after one second the angles are halfway; each frame it
        /// also calls OnScreenScroll with a vertical amount of four times the frame time.
        /// </summary>
        public IEnumerator FocusTileRoutine(bool forced = false)
        {
            if (!forced && tutorialStateModel.CurrentTutorial < 2) yield break;
            //get original x of camera
            Vector3 origRot = CityViewController.Instance.currentRotation;
            float duration = 0;
            while (duration < 2.0f)
            {
                duration += Time.deltaTime;

                float newX = Mathf.LerpAngle(origRot.x, this.transform.localEulerAngles.x, duration / 2);
                float newY = Mathf.LerpAngle(origRot.y, this.transform.localEulerAngles.y, duration / 2);
                float newZ = Mathf.LerpAngle(origRot.z, this.transform.localEulerAngles.z, duration / 2);
                CityViewController.Instance.currentRotation = new Vector3(newX, newY, newZ);
                CityViewController.Instance.OnScreenScroll(new Vector2(0, Time.deltaTime*4));
                yield return null;
            }

        }

    }
}
