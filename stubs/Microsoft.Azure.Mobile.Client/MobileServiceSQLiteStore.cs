// Stand-in for the Azure Mobile Apps SQLite local store (not the real library): the offline tables and the
// pending-operations queue ("__operations") kept as one JSON file, { table: { id: row } }.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.MobileServices.Query;
using Microsoft.WindowsAzure.MobileServices.Sync;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.WindowsAzure.MobileServices.SQLiteStore
{
    public class MobileServiceSQLiteStore : IMobileServiceLocalStore
    {
        private readonly string _path;
        private readonly JObject _tables = new JObject();

        public MobileServiceSQLiteStore(string fileName)
        {
            _path = Path.IsPathRooted(fileName) ? fileName : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName);
            try
            {
                if (File.Exists(_path) && MobileServiceJson.Parse(File.ReadAllText(_path)) is JObject saved)
                {
                    _tables = saved;
                }
            }
            catch (Exception e) when (e is IOException || e is JsonException)
            {
                System.Diagnostics.Debug.WriteLine("Local store unreadable, starting empty: " + e.Message);
            }
        }

        internal object Gate { get; } = new object();

        public void DefineTable<T>()
        {
            lock (Gate)
            {
                Table(typeof(T).Name);
            }
        }

        public Task DeleteAsync(MobileServiceTableQueryDescription query)
        {
            lock (Gate)
            {
                _tables.Remove(query.TableName);
                Save();
            }
            return Task.CompletedTask;
        }

        internal List<JObject> Rows(string table)
        {
            lock (Gate)
            {
                return Table(table).Properties().Select(p => (JObject)p.Value.DeepClone()).ToList();
            }
        }

        internal JObject Lookup(string table, string id)
        {
            lock (Gate)
            {
                return Table(table)[id]?.DeepClone() as JObject;
            }
        }

        internal void Upsert(string table, JObject row)
        {
            lock (Gate)
            {
                Table(table)[MobileServiceJson.Id(row)] = row.DeepClone();
            }
        }

        internal void Delete(string table, string id)
        {
            lock (Gate)
            {
                Table(table).Remove(id);
            }
        }

        internal void Save()
        {
            lock (Gate)
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
                    File.WriteAllText(_path, _tables.ToString(Formatting.None));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    throw new MobileServiceLocalStoreException("Could not write the local store " + _path, e);
                }
            }
        }

        /// <summary>
        /// Any table name is created on first use here, so a table that DefineTable never named
        /// still works; the real store rejects tables that were not defined.
        /// </summary>
        private JObject Table(string name)
        {
            if (!(_tables[name] is JObject table))
            {
                table = new JObject();
                _tables[name] = table;
            }
            return table;
        }
    }
}
