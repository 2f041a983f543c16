// Stand-in for MiniJSON: JSON text to and from plain objects, parsed by System.Text.Json.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        // Objects become Dictionary<string, object>, arrays List<object>, whole numbers long, other numbers
        // double; text that is not JSON gives null.
        public static object Deserialize(string json)
        {
            return JsonTree.Parse(json, false);
        }

        public static string Serialize(object obj)
        {
            return JsonSerializer.Serialize(obj);
        }
    }

    // Shared with SSJson: turns a parsed document into dictionaries, lists and boxed values.
    internal static class JsonTree
    {
        public static object Parse(string json, bool intNumbers)
        {
            if (json == null) return null;
            try
            {
                using (var doc = JsonDocument.Parse(json))
                {
                    return Convert(doc.RootElement, intNumbers);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object Convert(JsonElement e, bool intNumbers)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var p in e.EnumerateObject()) dict[p.Name] = Convert(p.Value, intNumbers);
                    return dict;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (var item in e.EnumerateArray()) list.Add(Convert(item, intNumbers));
                    return list;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number:
                    int i;
                    long l;
                    if (intNumbers && e.TryGetInt32(out i)) return i;
                    if (e.TryGetInt64(out l)) return l;
                    return e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }
}
