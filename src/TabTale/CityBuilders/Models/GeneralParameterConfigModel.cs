/*
 * Turns rows of string ids and values into typed tuning lookups. Find builds an id-to-value
 * dictionary on first use, and each getter parses the stored string with the invariant culture, so
 * "1.5" reads the same under any device locale.
 */
using System.Collections.Generic;
using System.Globalization;

namespace TabTale
{
    public class GeneralParameterConfigData : IConfigData
    {
        public string id;
        public string value;
    }

    // Tuning values by key; a missing or unreadable value gives the caller's default.
    public class GeneralParameterConfigModel : ConfigModel<GeneralParameterConfigData>
    {
        private Dictionary<string, string> _values;

        public string GetString(string key, string defaultValue)
        {
            string value = Find(key);
            // A stored empty string is returned as it is; only a missing key gives the default.
            return value ?? defaultValue;
        }

        public int GetInt(string key, int defaultValue)
        {
            int result;
            string value = Find(key);
            // A value that is not a whole number, such as "1.5", makes GetInt return the default.
            return value != null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public float GetFloat(string key, float defaultValue)
        {
            float result;
            string value = Find(key);
            return value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        private string Find(string key)
        {
            if (_values == null)
            {
                _values = new Dictionary<string, string>();
                foreach (GeneralParameterConfigData row in _configs)
                {
                    // A repeated id overwrites the earlier row, so the last one wins.
                    _values[row.id] = row.value;
                }
            }
            string value;
            return _values.TryGetValue(key, out value) ? value : null;
        }
    }
}
