using System.Collections.Generic;
using UnityEngine;

namespace TabTale.CityBuilders
{
    // One saved city. ground: "row,col,recipeId" per built tile (a fourth field ",secondsLeft" for a build still
    // under scaffold); air: "type,x,y,z,depth,secondsLeft" per decoration; the quantities follow the order of
    // GroundElementMenuView/DecorationSideBarView.SerializeElementQuantities (null until first saved);
    // color: [light, dark] ground colours (empty until set).
    public class CityData
    {
        public int level;
        public List<string> ground = new List<string>();
        public List<string> air = new List<string>();
        public List<int> groundQuantities;
        public List<int> airQuantities;
        public List<Color32> color = new List<Color32>();
    }

    public class CityStateData : IStateData
    {
        public List<CityData> cities = new List<CityData>();

        public string GetStateName()
        {
            return "cityState";
        }

        public string ToLogString()
        {
            return GetStateName() + " Cities: " + cities.Count;
        }

        public IStateData Clone()
        {
            CityStateData copy = new CityStateData();
            foreach (CityData city in cities)
            {
                copy.cities.Add(new CityData()
                {
                    level = city.level,
                    ground = new List<string>(city.ground),
                    air = new List<string>(city.air),
                    groundQuantities = city.groundQuantities == null ? null : new List<int>(city.groundQuantities),
                    airQuantities = city.airQuantities == null ? null : new List<int>(city.airQuantities),
                    color = new List<Color32>(city.color)
                });
            }
            return copy;
        }
    }

    // The saved cities, by index. Change a city through GetCity and then call Save_().
    public class CityStateModel : StateModel<CityStateData>
    {
        public int CityCount
        {
            get { return _data.cities.Count; }
        }

        public CityData GetCity(int index)
        {
            return index >= 0 && index < _data.cities.Count ? _data.cities[index] : null;
        }

        public void AddCity()
        {
            _data.cities.Add(new CityData());
            Save();
        }

        public void ResetCity(int index)
        {
            if (GetCity(index) != null)
            {
                _data.cities[index] = new CityData();
                Save();
            }
        }

        public void Save_()
        {
            Save();
        }

        // Keys "light" and "dark"; null while the city has no colours.
        public Dictionary<string, Color32> GetColorData(int index)
        {
            CityData city = GetCity(index);
            if (city == null || city.color.Count < 2)
            {
                return null;
            }
            return new Dictionary<string, Color32>() { { "light", city.color[0] }, { "dark", city.color[1] } };
        }

        public void SetColorData(int index, Color32 light, Color32 dark)
        {
            while (index >= _data.cities.Count)
            {
                _data.cities.Add(new CityData());
            }
            _data.cities[index].color = new List<Color32>() { light, dark };
            Save();
        }
    }
}
