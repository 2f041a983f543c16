/*
 * Reads a JSON array of rows from a Resources text asset named after the concrete model class on
 * first access and caches it for every later query. A missing or invalid asset is logged and gives
 * an empty table.
 */
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace TabTale
{
    public interface IConfigData
    {
    }

    // A config table: its rows are read once from the text asset "Config/<model class name>" (Resources/Config/<Name>.json).
    public abstract class ConfigModel<T> where T : class, IConfigData, new()
    {
        /// <summary>
        /// IncludeFields is needed because the row classes expose public fields, not properties.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions
        {
            IncludeFields = true,
            ReadCommentHandling = JsonCommentHandling.Skip,
            AllowTrailingCommas = true
        };

        private List<T> _rows;

        protected List<T> _configs
        {
            get
            {
                // A failed load also caches its empty list, so the asset is not looked up again.
                if (_rows == null)
                {
                    _rows = LoadRows();
                }
                return _rows;
            }
        }

        public IEnumerable<T> GetAllConfigs()
        {
            return _configs;
        }

        private List<T> LoadRows()
        {
            // GetType gives the subclass, for example "Config/GeneralParameterConfigModel".
            string path = "Config/" + GetType().Name;
            TextAsset asset = Resources.Load<TextAsset>(path);
            if (asset == null)
            {
                Debug.LogError("Config table " + path + " not found");
                return new List<T>();
            }
            try
            {
                // A JSON null literal deserializes to null, which becomes an empty list.
                return JsonSerializer.Deserialize<List<T>>(asset.text, jsonOptions) ?? new List<T>();
            }
            catch (JsonException e)
            {
                Debug.LogError("Config table " + path + " is not valid: " + e.Message);
                return new List<T>();
            }
        }
    }
}
