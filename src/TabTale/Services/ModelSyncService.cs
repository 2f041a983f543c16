/*
 * A coroutine that uploads one config object. Its runtime class name becomes the table and a
 * public string field named id becomes the row key. The whole object is serialised to JSON, fields
 * included, and handed to ConfigServer. The outcome is only logged, and the coroutine never yields
 * after the null check.
 */
using System.Collections;
using System.Reflection;
using System.Text.Json;
using GameServer;
using UnityEngine;

namespace TabTale
{
    // Sends config rows to the game's server: each row goes as JSON under its table (the row's class name) and its id.
    public class ModelSyncService
    {
        /// <summary>
        /// Without IncludeFields, System.Text.Json skips public fields, and this code reads rows
        /// through fields such as id.
        /// </summary>
        private static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { IncludeFields = true };

        private readonly ConfigServer server = ConfigServer.Instance;

        public IEnumerator UploadConfig(IConfigData config)
        {
            if (config == null)
            {
                Debug.LogWarning("ModelSyncService: nothing to upload");
                yield break;
            }
            string table = config.GetType().Name;
            // GetField finds only a public field named exactly "id". A property, another name or a
            // non-string value leaves id null.
            FieldInfo idField = config.GetType().GetField("id");
            string id = idField != null ? idField.GetValue(config) as string : null;
            // Serialising with the runtime type writes all of the row's own members, not just
            // those declared by IConfigData.
            string json = JsonSerializer.Serialize(config, config.GetType(), jsonOptions);
            if (server.PutConfig(table, id, json))
            {
                Debug.Log("ModelSyncService: uploaded " + table + " " + id);
            }
            else
            {
                Debug.LogWarning("ModelSyncService: server refused " + table + " row without an id");
            }
        }
    }
}
