/*
 * Gives each state model a data object that is loaded on first access and round-trips as JSON
 * through PlayerPrefs under the data's state name. The first read of _data loads it. Save
 * serializes the current object and flushes PlayerPrefs.
 */
using System.Text.Json;
using UnityEngine;

namespace TabTale
{
    public interface IStateData
    {
        string GetStateName();
        string ToLogString();
        IStateData Clone();
    }

    // Saved state: the data lives as JSON in PlayerPrefs under GetStateName(), read on first use.
    public abstract class StateModel<T> where T : class, IStateData, new()
    {
        /// <summary>
        /// IncludeFields is needed because the state data classes keep their values in public
        /// fields, which System.Text.Json skips by default.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

        private T _state;

        protected T _data
        {
            get
            {
                if (_state == null)
                {
                    _state = Load();
                }
                return _state;
            }
        }

        private static T Load()
        {
            T fresh = new T();
            string json = PlayerPrefs.GetString(fresh.GetStateName(), string.Empty);
            // A missing key yields the empty default, so a first run gets a new T with its field
            // initializers.
            if (string.IsNullOrEmpty(json))
            {
                return fresh;
            }
            try
            {
                // A JSON literal null deserializes to null and also falls back to the fresh
                // object.
                return JsonSerializer.Deserialize<T>(json, jsonOptions) ?? fresh;
            }
            catch (JsonException e)
            {
                Debug.LogError("Saved state " + fresh.GetStateName() + " is not valid: " + e.Message);
                return fresh;
            }
        }

        protected void Save()
        {
            // Going through _data rather than _state loads the state first, so a Save before any
            // read still writes a complete object.
            PlayerPrefs.SetString(_data.GetStateName(), JsonSerializer.Serialize(_data, jsonOptions));
            PlayerPrefs.Save();
        }
    }
}
