// Stand-in for Xamarin.Auth (not the real library): accounts and the account store, kept per service id in a
// JSON file in the app data folder. The Android stand-in adds AccountStore.Create(Context) over Create().
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username)
            : this(username, null)
        {
        }

        [JsonConstructor]
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = properties == null ? new Dictionary<string, string>() : new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; }
    }

    public class AccountStore
    {
        private static readonly object _lock = new object();
        private readonly string _path;

        protected AccountStore(string path)
        {
            _path = path;
        }

        public static AccountStore Create()
        {
            return new AccountStore(Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "accounts.json"));
        }

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (_lock)
            {
                return Load().TryGetValue(serviceId, out var accounts) ? accounts : new List<Account>();
            }
        }

        public void Save(Account account, string serviceId)
        {
            Change(serviceId, accounts =>
            {
                accounts.RemoveAll(a => a.Username == account.Username);
                accounts.Add(account);
            });
        }

        public void Delete(Account account, string serviceId)
        {
            Change(serviceId, accounts => accounts.RemoveAll(a => a.Username == account.Username));
        }

        private void Change(string serviceId, System.Action<List<Account>> change)
        {
            lock (_lock)
            {
                var all = Load();
                if (!all.TryGetValue(serviceId, out var accounts))
                {
                    all[serviceId] = accounts = new List<Account>();
                }
                change(accounts);
                // Each change rewrites the whole store as plain JSON text in the app data folder,
                // unlike the library, which keeps accounts in the platform's secure storage
                // (Keychain or KeyStore).
                File.WriteAllText(_path, JsonConvert.SerializeObject(all));
            }
        }

        private Dictionary<string, List<Account>> Load()
        {
            return File.Exists(_path)
                ? JsonConvert.DeserializeObject<Dictionary<string, List<Account>>>(File.ReadAllText(_path)) ?? new Dictionary<string, List<Account>>()
                : new Dictionary<string, List<Account>>();
        }
    }
}
