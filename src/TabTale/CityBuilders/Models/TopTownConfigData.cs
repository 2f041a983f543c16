using System.Collections.Generic;
using UnityEngine;

namespace TabTale.CityBuilders
{
    // A showcase town: ground entries "row,col,recipeId", air entries "type,x,y,z,depth,secondsLeft",
    // color [light, dark] as {"r","g","b","a"} objects, rotation of the ground in degrees.
    public class TopTownConfigData : IConfigData
    {
        public string id;
        public List<string> ground;
        public List<string> air;
        public List<Color32> color;
        public float rotation;
    }
}
