/*
 * Records which recipe ids each city has discovered and persists them through StateModel. A city
 * is keyed by its index as text, and a city with no discoveries has no entry at all. Save runs
 * only when something actually changes.
 */
using System.Collections.Generic;

namespace TabTale.CityBuilders
{
    public class RecipeStateData : IStateData
    {
        // Discovered recipe ids per city index.
        public Dictionary<string, List<string>> discovered = new Dictionary<string, List<string>>();

        public string GetStateName()
        {
            return "recipeState";
        }

        public string ToLogString()
        {
            int count = 0;
            foreach (List<string> ids in discovered.Values)
            {
                count += ids.Count;
            }
            return GetStateName() + " Cities: " + discovered.Count + " Discovered: " + count;
        }

        public IStateData Clone()
        {
            RecipeStateData copy = new RecipeStateData();
            foreach (KeyValuePair<string, List<string>> city in discovered)
            {
                // Each city's list is copied, so adding to the clone's lists leaves this state's
                // lists untouched.
                copy.discovered[city.Key] = new List<string>(city.Value);
            }
            return copy;
        }
    }

    // Which recipes each city has discovered.
    public class RecipeStateModel : StateModel<RecipeStateData>
    {
        public bool IsRecipeDiscovered(string id, int cityIndex)
        {
            List<string> ids;
            // The key is the index as text, e.g. city 2 uses "2"; a city without an entry counts
            // as having discovered nothing.
            return _data.discovered.TryGetValue(cityIndex.ToString(), out ids) && ids.Contains(id);
        }

        // True only when the recipe was not yet discovered in that city; the discovery is saved.
        public bool MarkRecipeDiscovered(string id, int cityIndex)
        {
            if (IsRecipeDiscovered(id, cityIndex))
            {
                return false;
            }
            List<string> ids;
            // A city's first discovery creates its list, so the dictionary holds only cities that
            // have discovered something.
            if (!_data.discovered.TryGetValue(cityIndex.ToString(), out ids))
            {
                ids = new List<string>();
                _data.discovered[cityIndex.ToString()] = ids;
            }
            ids.Add(id);
            Save();
            return true;
        }

        // A trashed city starts over with nothing discovered.
        public void ResetCity(int cityIndex)
        {
            // Save runs only when an entry existed, so resetting a city with no discoveries writes
            // nothing.
            if (_data.discovered.Remove(cityIndex.ToString()))
            {
                Save();
            }
        }
    }
}
