/*
 * Extends the shared accounts list with a bindable flag that reports whether the list holds no
 * items after a refresh.
 */
using System;
using System.Threading.Tasks;
using Melsano.CrossAuthenticator;
using Melsano.CrossAuthenticator.Xam;
using Melsano.Xam.Common;
using Xamarin.Essentials;

namespace Melsano.WebPkiApp.ViewModels
{
    class AccountsViewModel : BaseAccountsViewModel
    {
        public Observable<bool> IsEmpty { get; set; }

        public AccountsViewModel()
        {
            IsEmpty = new Observable<bool>(false);
        }

        public override async Task RefreshAccountsAsync()
        {
            // The base refresh is awaited first, so the flag reads Items only after that refresh
            // completes.
            await base.RefreshAccountsAsync();

            IsEmpty.Value = Items.Count == 0;
        }
    }
}
