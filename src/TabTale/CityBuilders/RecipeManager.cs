/*
 * Builds recipe lookup tables from the config once injection is done. It then answers queries for
 * a recipe by id, by a set of ground elements, or by combining existing recipes. Init parses every
 * non-hidden config entry, drops bad ones, and files each recipe into one of four groups. Rewards
 * are keyed by RewardItemType, junk and scaffolds by id, and ordinary recipes both by id and by a
 * canonical string built from their element grid. Most queries also mark the found recipe as
 * discovered for the current city through the state model and dispatch recipeDiscoveredSignal when
 * that call returns true.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Services.Analytics;

namespace TabTale.CityBuilders
{
	public class RecipeManager
	{
	
	    private Dictionary<string, Recipe>              recipeUIDMap;
	    private Dictionary<string, Recipe>              recipeIDMap;
	    private List<Recipe>                            allRecipes;
        private List<Recipe>                            allRewards;
        private Dictionary<RewardItemType, Recipe>      rewardsMap;
        private List<Recipe>                            allJunk;
        private Dictionary<string, Recipe>              junkMap;
        private List<Recipe>                            allScaffolds;
        private Dictionary<string, Recipe>              scaffoldsMap;
        private int                                     cityIndex;
        /// <summary>
        /// Becomes true only at the end of Init. Until then the element-based queries return null.
        /// </summary>
        private bool                                    managerReady;

        /// <summary>
        /// Static, so subscribers are shared across all instances. It fires after each Init, once
        /// the tables are filled.
        /// </summary>
        public static event Action                      onRecipeLoaded;

        [Inject]
        public RecipeDiscoveredSignal           recipeDiscoveredSignal { get; set; }
        [Inject]
	    public RecipeConfigModel                recipeConfigModel { get; set; }
        [Inject]
        public RecipeStateModel                 recipeStateModel { get; set; }

	    /// <summary>
	    /// Runs after the injected properties are set, so recipeConfigModel is available. The
	    /// tables must be created before ReformatRecipeConfig fills them.
	    /// </summary>
	    [PostConstruct]
	    public void Init()
	    {
	        recipeUIDMap = new Dictionary<string, Recipe>();
            recipeIDMap = new Dictionary<string, Recipe>();
            allRecipes = new List<Recipe>();
            allRewards = new List<Recipe>();
            rewardsMap = new Dictionary<RewardItemType, Recipe>();
            allJunk = new List<Recipe>();
            junkMap = new Dictionary<string, Recipe>();
            allScaffolds = new List<Recipe>();
            scaffoldsMap = new Dictionary<string, Recipe>();

	        ReformatRecipeConfig();

            managerReady = true;

            if (onRecipeLoaded != null) {
                onRecipeLoaded.Invoke ();
            }

	    }

	    private void ReformatRecipeConfig()
	    {
	        var rawConfig = recipeConfigModel.GetAllConfigs();

	        foreach (RecipeConfigData rd in rawConfig)
	        {
                // Hidden entries never become Recipe objects, so no query can return them.
                if (rd.hidden) {
                    continue;
                }

	            Recipe recipe = new Recipe(rd);

	            if (recipe.id.Equals(Recipe.BAD_RECIPE_ID))
	                continue;

	            AddRecipeToMap(recipe);
	        }
            AllRecipes();

	    }

	    /// <summary>
	    /// Builds an order-independent key for a grid. Each row becomes the concatenated integer
	    /// values of its elements, the row strings are sorted, and each is appended after a "&gt;".
	    /// For example, rows [3,12] and [5] give "312" and "5", which sort to "&gt;312&gt;5".
	    /// Swapping the two rows gives the same key, but reordering elements inside a row does not.
	    /// An empty grid gives an empty string.
	    /// </summary>
	    private string RecipeUniqueIdentifier(List<List<GroundElementType>> recipe)
	    {
	        List<string> descriptionNumbers = new List<string>();

	        foreach (List<GroundElementType> list in recipe)
	        {
	            string aRecipeDescription = string.Empty;
	            foreach (GroundElementType type in list)
	            {
	                string spinePrint = ((int) type).ToString();
	                aRecipeDescription += spinePrint;
	            }
	            descriptionNumbers.Add(aRecipeDescription);
	        }

	        descriptionNumbers.Sort();

	        string uid = string.Empty;
	        foreach (string s in descriptionNumbers)
	        {
	            uid = uid + ">" + s;
	        }

	        return uid;
	    }

	    /// <summary>
	    /// Dictionary.Add throws on a duplicate key. Two recipes with the same id in one group, or
	    /// two ordinary recipes with the same grid key, therefore make Init throw.
	    /// </summary>
	    private void AddRecipeToMap(Recipe recipe) {

            if (recipe.isReward) {
                allRewards.Add(recipe);
                // The reward key comes from the id parsed as an integer, the same value the Recipe
                // constructor already parsed successfully.
                rewardsMap.Add(((RewardItemType)(int.Parse(recipe.id))), recipe);
                return;
            }

            if (recipe.group == Recipe.RecipeGroup.Junk1) {
                allJunk.Add(recipe);
                junkMap.Add(recipe.id, recipe);
                return;
            }

            if (recipe.group == Recipe.RecipeGroup.Scaffolds1) {
                allScaffolds.Add(recipe);
                scaffoldsMap.Add(recipe.id, recipe);
                return;
            }
                
            allRecipes.Add(recipe);
            string uid = RecipeUniqueIdentifier (recipe.recipe);
            recipeUIDMap.Add (uid, recipe);
            recipeIDMap.Add (recipe.id, recipe);
        }

        /// <summary>
        /// Searches ordinary ids first, then rewards, then junk, then scaffolds. The reward check
        /// parses the id as an integer, so a non-numeric id that is not an ordinary recipe throws
        /// FormatException before junk and scaffolds are searched.
        /// </summary>
        private Recipe FindRecipeByID(string id) {

            if (recipeIDMap.ContainsKey(id)) {
                return recipeIDMap[id];
            }

            if (rewardsMap.ContainsKey((RewardItemType)(int.Parse(id)))) {
                return rewardsMap[(RewardItemType)(int.Parse(id))];
            }

            if(junkMap.ContainsKey(id)) {
                return junkMap[id];
            }

            if(scaffoldsMap.ContainsKey(id)) {
                return scaffoldsMap[id];
            }

            return null;
        }

	    private Recipe FindRecipeByUID(string uid)
	    {
	        if (recipeUIDMap.ContainsKey(uid))
	        {
	            return recipeUIDMap[uid];
	        }

	        return null;
	    }

	    public void MarkRecipeAsDiscovered(Recipe recipe)
	    {
	        // A city index of -1 turns discovery off. Until SetCityIndex is called, cityIndex
	        // keeps its default of 0.
	        if (recipe == null || cityIndex == -1)
	            return;

	        var result = recipeStateModel.MarkRecipeDiscovered(recipe.id, cityIndex);

	        if (result)
	        {
	            recipeDiscoveredSignal.Dispatch(recipe);
	        }
	    }    

	    public bool IsReady() {
            return managerReady;
        }

	    public void SetCityIndex(int index)
	    {
	        cityIndex = index;
	    }

	    /// <summary>
	    /// Left-pads the id with zeros to three characters, so "7" becomes "007". Longer ids are
	    /// left unchanged. Discovery is marked only when the discovered flag is true; a null result
	    /// is ignored by MarkRecipeAsDiscovered.
	    /// </summary>
	    public Recipe RecipeForRecipeID(string id, bool discovered = true) {
	        if (string.IsNullOrEmpty(id)) {
	            Debug.LogError("RecipeForRecipeID has null parameter");
	            return null;
	        }

	        while (id.Length < 3) {
	            id = "0" + id;
	        }

	        Recipe recipe = FindRecipeByID(id);

	        if (discovered) {
	            MarkRecipeAsDiscovered (recipe);
	        }

	        return recipe;
	    }

        public Recipe RecipeForSingleElementType(GroundElementType element, bool discovered = true) {
            // Grass and Destroy never map to a recipe, even if a single-element recipe with that
            // value exists.
            if (element == GroundElementType.Grass || element == GroundElementType.Destroy) {
                return null;
            }

            List<GroundElementType> list = new List<GroundElementType> {element};
            return RecipeForElementTypes (list, discovered);
        }

	    public Recipe RecipeForElementTypes(List<GroundElementType> elements, bool discovered = true)
	    {
            if (elements == null) {
	            Debug.LogError("RecipeForElementTypes has null paramenter");
                return null;
            }

            List<List<GroundElementType>> list = new List<List<GroundElementType>>();
            list.Add (elements);

            return RecipeForElementTypes(list, discovered);
        }

        /// <summary>
        /// Looks up the order-independent key of the given grid. It returns null if Init has not
        /// finished or if no ordinary recipe has exactly that key.
        /// </summary>
        public Recipe RecipeForElementTypes(List<List<GroundElementType>> elements, bool discovered = true)
        {

            if (elements == null) {
                Debug.LogError("RecipeForElementTypes has null paramenter");
                return null;
            }

            if( !IsReady() )
                return null;

            string uid = RecipeUniqueIdentifier(elements);

            Recipe recipe = FindRecipeByUID(uid);

            if (discovered) {
                MarkRecipeAsDiscovered (recipe);
            }

            return recipe;
        }

        /// <summary>
        /// Appends the new element's integer to the end of the base recipe's key, which extends the
        /// row that sorts last. For example, base "&gt;312&gt;5" plus element 7 gives
        /// "&gt;312&gt;57". This matches a recipe only if that exact string is the key of an
        /// ordinary recipe. With no base recipe, the element is looked up on its own.
        /// </summary>
        public Recipe RecipeForRecipePlusElement(Recipe baseRecipe, GroundElementType additionalElement, bool discovered = true) {
            if (baseRecipe == null) {
                return RecipeForSingleElementType (additionalElement, discovered);
            }
                
            if( !IsReady() )
                return null;

            List<List<GroundElementType>> elementList = baseRecipe.recipe;
            if (elementList == null) {
                return null;
            }

            string uid = RecipeUniqueIdentifier (elementList);

            string changedUid = uid + (int)additionalElement;

            Recipe recipe = FindRecipeByUID(changedUid);

            if (discovered) {
                MarkRecipeAsDiscovered (recipe);
            }

            return recipe;
        }

        /// <summary>
        /// Uses only the first row of each recipe. A reward, junk or scaffold recipe anywhere in
        /// the list gives null at once. A recipe with an empty grid would throw on index 0.
        /// </summary>
        public Recipe RecipeForSetOfRecipes(List<Recipe> recipes, bool discovered = true) {
            if (recipes == null) {
                Debug.LogError("RecipeForSetOfRecipes has null paramenter");
                return null;
            }

            if( !IsReady() )
                return null;

            List<List<GroundElementType>> elements = new List<List<GroundElementType>>();
            foreach (Recipe recipe in recipes) {
                
                if (recipe.isReward || recipe.group == Recipe.RecipeGroup.Junk1 || recipe.group == Recipe.RecipeGroup.Scaffolds1) {
                    return null;
                }

                List<GroundElementType> list = recipe.recipe[0];
                elements.Add (list);
            }

            string uid = RecipeUniqueIdentifier(elements);

            Recipe recipeD = FindRecipeByUID(uid);
            if (discovered) {
                MarkRecipeAsDiscovered (recipeD);
            }

            return recipeD;
        }

        //Rewards
        public Recipe RecipeForRewardItemType(RewardItemType type) {
            // AllRewards is null only before Init runs, and the rewards table is null then as
            // well, so this guards against lookups made too early.
            if (AllRewards() == null) {
                return null;
            }

            if (rewardsMap.ContainsKey(type)) {
                return rewardsMap[type];
            }

            return null;
        }




        //Special Requests
        public Recipe RecipeForResidentRequestType(ThoughtBubbleView.ResidentRequestType type) {
            // Formats the request type's integer as a three-digit id, so 9 becomes "009".
            // Discovery is not marked for these lookups.
            return RecipeForRecipeID(((int)type).ToString("000"), false);
        }


	    public List<Recipe> AllRecipes()
	    {
	        return allRecipes;
	    }

        public List<Recipe> AllRewards()
        {
            return allRewards;
        }

        public List<Recipe> AllJunk() {
            return allJunk;
        }



        public bool RecipeMatchesRequestType(Recipe recipe, ThoughtBubbleView.BuildingRequestType requestType) {

            // Cleaning requests accept any cleanable recipe, and trim requests accept only ids
            // "009" and "010". Every other request type returns false.
            if (requestType == ThoughtBubbleView.BuildingRequestType.CleanBuilding) {
                return recipe.cleanable;
            }

            if (requestType == ThoughtBubbleView.BuildingRequestType.TrimTree) {
                return (recipe.id == "009" || recipe.id == "010");
            }

            return false;

        }

        //Discovered things

        public bool IsRecipeDiscovered(Recipe recipe) {
            // With discovery turned off (city index -1), every recipe counts as discovered.
            if (cityIndex == -1)
                return true;

            return recipeStateModel.IsRecipeDiscovered(recipe.id, cityIndex);
        }
	}
}
