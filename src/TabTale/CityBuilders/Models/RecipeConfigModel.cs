using System.Collections.Generic;

namespace TabTale.CityBuilders
{
    // One row of the recipe table, read by Recipe: element names per tile in "recipe", the optional strings
    // left null mean the default, and "connections"/"switches" are only present on connectable/switching buildings.
    public class RecipeConfigData : IConfigData
    {
        public string id;
        public string name;
        public bool hidden;
        public int width;
        public int height;
        public float buildSeconds;
        public bool reward;
        public string group;
        public string constructionEffect;
        public string tileAnimation;
        public bool cleanable;
        public List<List<string>> recipe;
        public List<string> relatedRecipes;
        public List<string> connections;
        public List<string> switches;
    }

    public class RecipeConfigModel : ConfigModel<RecipeConfigData>
    {
    }
}
