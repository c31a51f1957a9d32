// Stand-in of Xamarin.Auth's AccountStore for the phone stand-in: accounts per service, kept in
// one JSON file in the app's data folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using StandIn;

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public sealed class AccountStore
    {
        private static readonly object Gate = new object();

        private AccountStore() { }

        /// <summary>
        /// The password is ignored and accounts are written as plain JSON, unlike Xamarin.Auth,
        /// whose Android store keeps them in a keystore protected by that password.
        /// </summary>
        public static AccountStore Create(string password) => new AccountStore();

        private static string File => Path.Combine(Phone.Current.AppData, "files", "accounts.json");

        private static Dictionary<string, List<Account>> Load() =>
            System.IO.File.Exists(File) ? JsonSerializer.Deserialize<Dictionary<string, List<Account>>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, List<Account>>();

        private static void Store(Dictionary<string, List<Account>> all) => System.IO.File.WriteAllText(File, JsonSerializer.Serialize(all));

        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (Gate)
                return Load().TryGetValue(serviceId, out var list) ? list : new List<Account>();
        }

        public void Save(Account account, string serviceId)
        {
            lock (Gate)
            {
                var all = Load();
                if (!all.TryGetValue(serviceId, out var list))
                    all[serviceId] = list = new List<Account>();
                list.RemoveAll(a => a.Username == account.Username);
                list.Add(account);
                Store(all);
            }
        }

        public void Delete(Account account, string serviceId)
        {
            lock (Gate)
            {
                var all = Load();
                if (all.TryGetValue(serviceId, out var list))
                    list.RemoveAll(a => a.Username == account.Username);
                Store(all);
            }
        }
    }
}
