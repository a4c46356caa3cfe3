// Stand-in for the Xamarin.Auth package (not served): its account store, which on the phone keeps
// accounts in the platform's secure store. Here accounts live in memory for the process.
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username) { Username = username; }
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public abstract class AccountStore
    {
        public static AccountStore Create() => new MemoryAccountStore();

        public abstract IEnumerable<Account> FindAccountsForService(string serviceId);
        public abstract void Save(Account account, string serviceId);
        public abstract void Delete(Account account, string serviceId);

        class MemoryAccountStore : AccountStore
        {
            static readonly List<(string Service, Account Account)> accounts = new List<(string, Account)>();

            public override IEnumerable<Account> FindAccountsForService(string serviceId)
            {
                // Finds return the saved Account instances themselves, so changing a found
                // account's Properties changes what later finds return even without Save;
                // Xamarin.Auth's platform stores hand back fresh copies read from storage.
                lock (accounts) return accounts.Where(a => a.Service == serviceId).Select(a => a.Account).ToList();
            }

            public override void Save(Account account, string serviceId)
            {
                lock (accounts)
                {
                    accounts.RemoveAll(a => a.Service == serviceId && a.Account.Username == account.Username);
                    accounts.Add((serviceId, account));
                }
            }

            public override void Delete(Account account, string serviceId)
            {
                lock (accounts) accounts.RemoveAll(a => a.Service == serviceId && a.Account.Username == account.Username);
            }
        }
    }
}
