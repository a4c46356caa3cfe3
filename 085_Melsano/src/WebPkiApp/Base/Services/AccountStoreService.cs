using System.Linq;
using Xamarin.Auth;

namespace Melsano.WebPkiApp.Base.Services
{
    /// <summary>
    /// The device's cloud account (the id the cloud gave at registration), kept in the platform's
    /// account store under the app's name.
    /// </summary>
    public class AccountStoreService
    {
        private static AccountStoreService instance;

        public static AccountStoreService Instance => instance ?? (instance = new AccountStoreService());

        private readonly AccountStore store = AccountStore.Create();

        private string ServiceId => WebPkiAppConnector.Configuration.AppName;

        /// <summary>
        /// Null until the device is registered.
        /// </summary>
        public string Username => store.FindAccountsForService(ServiceId).FirstOrDefault()?.Username;

        /// <summary>
        /// Replaces any account saved before, so Username is the last registration.
        /// </summary>
        public void SaveCredentials(string username)
        {
            foreach (var account in store.FindAccountsForService(ServiceId))
            {
                store.Delete(account, ServiceId);
            }
            store.Save(new Account(username), ServiceId);
        }
    }
}
