// Stand-in for the App Service's database (not the real service): table rows, sign-in credentials and issued tokens
// held as JSON in memory, written to the file named by BACKEND_DATA_FILE (when set) after every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace Backend
{
    public sealed class Store
    {
        private static readonly string[] SystemProperties = { "id", "createdAt", "updatedAt", "version", "deleted" };
        private readonly string _path;
        private readonly JsonObject _state;

        public Store(string path)
        {
            _path = string.IsNullOrEmpty(path) ? null : path;
            _state = _path != null && File.Exists(_path) ? JsonNode.Parse(File.ReadAllText(_path)).AsObject() : new JsonObject();
        }

        public object Gate { get; } = new object();

        public JsonObject Credentials => Section(_state, "credentials");
        public JsonObject Tokens => Section(_state, "tokens");

        public JsonArray Table(string name)
        {
            var tables = Section(_state, "tables");
            var key = tables.Select(p => p.Key).FirstOrDefault(k => Same(k, name)) ?? name;
            return (tables[key] ??= new JsonArray()).AsArray();
        }

        public IEnumerable<JsonObject> Rows(string table) => Table(table).OfType<JsonObject>();

        public JsonObject Find(string table, string id) => Rows(table).FirstOrDefault(r => Str(r, "id") == id);

        public void Save()
        {
            if (_path == null)
            {
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path + ".tmp", _state.ToJsonString());
            File.Move(_path + ".tmp", _path, true);
        }

        // A new row: server id when none was sent, system properties stamped.
        public JsonObject Insert(string table, JsonObject row)
        {
            Normalize(row);
            if (string.IsNullOrEmpty(Str(row, "id")))
            {
                Set(row, "id", Guid.NewGuid().ToString("N"));
            }
            Stamp(row, true);
            Table(table).Add(row);
            return row;
        }

        // Copies the sent columns onto the stored row (system properties stay the server's) and bumps its version.
        public static JsonObject Merge(JsonObject row, JsonObject changes)
        {
            foreach (var (name, value) in changes.ToList())
            {
                if (!SystemProperties.Any(s => Same(s, name)))
                {
                    Set(row, name, value?.DeepClone());
                }
            }
            Stamp(row, false);
            return row;
        }

        public static void Stamp(JsonObject row, bool created)
        {
            var now = DateTimeOffset.UtcNow;
            if (created)
            {
                Set(row, "createdAt", now);
                Set(row, "deleted", false);
            }
            Set(row, "updatedAt", now);
            Set(row, "version", Convert.ToBase64String(Guid.NewGuid().ToByteArray()));
        }

        // System properties are camelCase whatever case the client sent.
        public static void Normalize(JsonObject row)
        {
            foreach (var name in SystemProperties)
            {
                var value = Get(row, name);
                if (value != null || row.Any(p => Same(p.Key, name)))
                {
                    Set(row, name, value?.DeepClone());
                }
            }
        }

        public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        public static JsonObject Section(JsonObject parent, string name) => (parent[name] ??= new JsonObject()).AsObject();

        public static JsonNode Get(JsonObject o, string name) => o?.FirstOrDefault(p => Same(p.Key, name)).Value;

        public static string Str(JsonObject o, string name) => Get(o, name) is JsonValue v && v.TryGetValue(out string s) ? s : null;

        public static bool Bool(JsonObject o, string name) => Get(o, name) is JsonValue v && v.TryGetValue(out bool b) && b;

        public static void Set(JsonObject o, string name, JsonNode value)
        {
            foreach (var key in o.Select(p => p.Key).Where(k => Same(k, name)).ToList())
            {
                o.Remove(key);
            }
            o[name] = value;
        }
    }
}
