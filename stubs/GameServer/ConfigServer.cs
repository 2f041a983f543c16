// Stand-in for the game's server (its config upload endpoint): keeps every uploaded config row in memory.
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public class ConfigServer
    {
        private static readonly ConfigServer instance = new ConfigServer();
        public static ConfigServer Instance { get { return instance; } }

        // table name -> row id -> row JSON
        private readonly Dictionary<string, Dictionary<string, string>> tables = new Dictionary<string, Dictionary<string, string>>();
        private readonly object gate = new object();

        // Stores a row, replacing an earlier upload with the same table and id; false when the request names no table or id.
        public bool PutConfig(string table, string id, string json)
        {
            if (string.IsNullOrEmpty(table) || string.IsNullOrEmpty(id) || json == null)
            {
                return false;
            }
            lock (gate)
            {
                Dictionary<string, string> rows;
                if (!tables.TryGetValue(table, out rows))
                {
                    rows = new Dictionary<string, string>();
                    tables[table] = rows;
                }
                rows[id] = json;
            }
            return true;
        }

        public IList<string> Tables
        {
            get { lock (gate) { return tables.Keys.OrderBy(k => k).ToList(); } }
        }

        // The rows received for a table (id -> JSON), empty when none.
        public IDictionary<string, string> GetTable(string table)
        {
            lock (gate)
            {
                Dictionary<string, string> rows;
                return tables.TryGetValue(table, out rows) ? new Dictionary<string, string>(rows) : new Dictionary<string, string>();
            }
        }

        // One row's JSON, or null.
        public string GetConfig(string table, string id)
        {
            lock (gate)
            {
                Dictionary<string, string> rows;
                string json;
                return tables.TryGetValue(table, out rows) && rows.TryGetValue(id, out json) ? json : null;
            }
        }
    }
}
