/*
 * Turns one RecipeConfigData entry into a Recipe, parsing the group, construction effect and tile
 * animation names into enums. Reward, junk and scaffold recipes keep only their basic fields.
 * Other recipes also convert their grid of element names into GroundElementType values and filter
 * their related-recipe and connection lists. Any SystemException during this work is logged, and
 * the recipe's id is set to BAD_RECIPE_ID so that callers can discard it. Static helpers decide
 * whether a car, boat or train can travel a recipe by checking its id.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;


namespace TabTale.CityBuilders
{
	public class Recipe
	{
        /// <summary>
        /// A non-reward group string is matched to these names by Enum.Parse, so it must be a name
        /// such as Group2 or a numeric string. A numeric string is accepted even if it matches no
        /// member listed here.
        /// </summary>
        public enum RecipeGroup {
            None=0,
            Group1=1,
            Group2=2,
            Group3=3,
            Group4=4,
            Group5=5,
            Reward=100,
            Junk1=200,
            Scaffolds1=300
        };

        /// <summary>
        /// Marks a recipe whose config failed to parse. RecipeManager drops any recipe carrying
        /// this id.
        /// </summary>
        public const string BAD_RECIPE_ID = "-999";

	    public string                   id;
	    public string                   name;
        public bool                     hidden;
	    public int                      width;
	    public int                      height;
	    public float                    buildSeconds;
	    public RecipeGroup              group;
	    public List<List<GroundElementType>>      recipe;
	    public List<string>             relatedRecipes;
        public int                      rewardLevel;
        public bool                     isReward;
        public bool                     hasConnection;
        public bool                     hasSwitch;
	    public List<string>             connections;
        public RewardItemType           rewardItemType;
        public bool                     cleanable;
        public BuildingConstructionEffect constructionEffect;
        public TileAnimation            tileAnimation;

        /// <summary>
        /// Values are read into locals and copied to fields only after every parse succeeds, so a
        /// failing entry leaves its fields at defaults and its id set to BAD_RECIPE_ID.
        /// </summary>
        public Recipe(RecipeConfigData recipeConfigData)
		{
            string          id;
            string          name;
            bool            hidden;
            int             width;
            int             height;
            float           buildSeconds;
            bool            reward;
            RecipeGroup     group = RecipeGroup.None;
            List<List<GroundElementType>>         recipe;
            List<string>    relatedRecipes;
            bool            hasConnection;
            bool            hasSwitch;
            bool            cleanable;
            List<string>    connections;
            BuildingConstructionEffect    constructionEffect = BuildingConstructionEffect.Dust;
            TileAnimation               tileAnimation = TileAnimation.Lower;
        
            try 
            {
                id = recipeConfigData.id;
                name = recipeConfigData.name;
                hidden = recipeConfigData.hidden;
                width = recipeConfigData.width;
                height = recipeConfigData.height;
                buildSeconds = recipeConfigData.buildSeconds;
                reward = recipeConfigData.reward;

                if(recipeConfigData.group != null) {

                    if (reward) {
                        // Takes the trailing digits of the group string as the reward level, so a
                        // group of "Reward3" gives 3. If the string has no trailing digits,
                        // Convert.ToInt32 receives an empty string and throws FormatException,
                        // which the catch turns into a bad recipe.
                        rewardLevel = System.Convert.ToInt32(Regex.Match(recipeConfigData.group, @"\d+$").Value);
                        group = RecipeGroup.Reward;
                    } 
                    else
                    {
                        // Enum.Parse is case-sensitive and throws ArgumentException for an unknown
                        // name. That exception is a SystemException, so it is caught below.
                        group = (RecipeGroup) Enum.Parse(typeof(RecipeGroup), recipeConfigData.group );
                    }
                }

                if (recipeConfigData.constructionEffect != null) {
                    constructionEffect = (BuildingConstructionEffect) Enum.Parse(typeof(BuildingConstructionEffect), recipeConfigData.constructionEffect );
                }

                if (recipeConfigData.tileAnimation != null) {
                    tileAnimation = (TileAnimation) Enum.Parse(typeof(TileAnimation), recipeConfigData.tileAnimation );
                }

                // Reward, junk and scaffold recipes skip the element grid, the related recipes and
                // the connections, so those fields stay null. Only id, name, hidden, size, build
                // time, group and tile animation are copied.
                if (reward || group == RecipeGroup.Junk1 || group == RecipeGroup.Scaffolds1) {
                    this.id = id;
                    this.name = name;
                    this.hidden = hidden;
                    this.width = width;
                    this.height = height;
                    this.buildSeconds = buildSeconds;
                    this.group = group;
                    this.tileAnimation = tileAnimation;

                    if (reward) {
                        this.isReward = reward;
                        // A reward id must parse as an integer, which becomes the RewardItemType
                        // value; for example "005" gives 5. A non-numeric id throws, and the
                        // recipe is marked bad.
                        rewardItemType = (RewardItemType) int.Parse (id);
                    }
                } else {
                    List<List<string>> rawRecipe = recipeConfigData.recipe;
                    recipe = ConvertRecipeObjectListToTypedList (rawRecipe);

                    List<string> rawRelatedRecipes = recipeConfigData.relatedRecipes;
                    relatedRecipes = ConvertObjectListToStringList (rawRelatedRecipes);

                    // The flags depend on whether the lists are present, not on what they contain.
                    // hasConnection is cleared further down if filtering leaves no connections.
                    hasConnection = recipeConfigData.connections != null;
                    hasSwitch = recipeConfigData.switches != null;
                    cleanable = recipeConfigData.cleanable;

                    if (hasConnection) {
                        List<string> rawConnections = recipeConfigData.connections;
                        connections = ConvertObjectListToStringList (rawConnections);
                    } else {
                        connections = new List<string> ();
                    }

                    this.name = name;
                    this.hidden = hidden;
                    this.width = width;
                    this.height = height;
                    this.buildSeconds = buildSeconds;
                    this.group = group;
                    this.recipe = recipe;
                    this.relatedRecipes = relatedRecipes;
                    this.hasConnection = hasConnection;
                    this.hasSwitch = hasSwitch;
                    this.cleanable = cleanable;
                    this.connections = connections;
                    this.constructionEffect = constructionEffect;
                    this.tileAnimation = tileAnimation;

                    // The config list may exist but hold only null or empty strings, which the
                    // converter drops. In that case the recipe reports no connection.
                    if (connections.Count <= 0) {
                        this.hasConnection = false;
                    }

                    this.id = id;
                }
            }
            catch (SystemException e) 
            {
                // Only SystemException is caught, which covers the parse, format and
                // null-reference failures above. The fields set before the throw remain, but the
                // id is overwritten so the recipe is discarded.
                Debug.LogError(e.ToString());
                this.id = BAD_RECIPE_ID;
            }
		
		}

        /// <summary>
        /// Converts each row of element names, keeping both row order and element order. A single
        /// unknown name, or a null list, throws and makes the whole recipe bad.
        /// </summary>
        private List<List<GroundElementType>> ConvertRecipeObjectListToTypedList(List<List<string>> recipe) {
            List<List<GroundElementType>> typedList = new List<List<GroundElementType>>();

            foreach (List<string> element in recipe) {
                List<GroundElementType> typedElementList = new List<GroundElementType>();
                foreach (string s in element) {
                    typedElementList.Add((GroundElementType)Enum.Parse(typeof(GroundElementType), s));
                }
                typedList.Add(typedElementList);
            }

            return typedList;
        }

	    /// <summary>
	    /// Copies the list while dropping null and empty entries, and keeps the order. A null input
	    /// list throws NullReferenceException.
	    /// </summary>
	    private List<string> ConvertObjectListToStringList(List<string> objectList) {
            List<string> stringList = new List<string>();
            
            foreach (string val in objectList) {
                if (!string.IsNullOrEmpty(val)) {
                    stringList.Add(val);
                }
            }

            return stringList;
        }

        /// <summary>
        /// Chooses the vertex check by vehicle type. Any vehicle type without a case returns false.
        /// </summary>
        public static bool CanBeTraveledByType(Recipe r, VehicleType vt) {
            switch (vt) {
                case VehicleType.CAR:
                    return CanBeTraveledByCar(r);
                case VehicleType.BOAT:
                    return CanBeTraveledByBoat(r);
                case VehicleType.TRAIN:
                    return CanBeTraveledByTrain(r);

                default:
                    return false;
            }
        }

	    /// <summary>
	    /// Travel permission is fixed by exact string comparison on the id. Ids must therefore be
	    /// three-digit and zero-padded; "21" does not match "021".
	    /// </summary>
	    public static bool CanBeTraveledByCar(Recipe r)
        {
            switch (r.id)
            {
                case "021":
                case "025":
                case "026":
                case "030":
                case "032":
                case "034":
                    return true;
                default:
                    return false;
            }
        }

        public static bool CanBeTraveledByBoat(Recipe r){

            switch (r.id){
                case "017":
                    return true;
                default:
                    return false;
            }

        }

        public static bool CanBeTraveledByTrain(Recipe r)
        {
            switch (r.id)
            {
                case "022":
                case "028":
                case "029":
                case "033":
                    return true;
                default:
                    return false;
            }
        }

	}

}
