// Stand-in for the SSJson helper TopTownsPopup uses: JSON text to and from plain objects, parsed by System.Text.Json.
using System.Text.Json;

namespace C4A.Utils
{
    public static class SSJson
    {
        // Objects become Dictionary<string, object>, arrays List<object>, whole numbers int (long when too big),
        // other numbers double; text that is not JSON gives null.
        public static object Decode(string json)
        {
            return MiniJSON.JsonTree.Parse(json, true);
        }

        public static string Encode(object obj)
        {
            return JsonSerializer.Serialize(obj);
        }
    }
}
