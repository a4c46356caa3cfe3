/*
 * Shows one account's issuer, user and current one-time code in a list cell, with a progress bar
 * that drains toward the next code. Each new binding context stops the old token watcher and
 * starts one for the new account. Appearing and disappearing restart and pause it.
 */
using System;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Melsano.CrossAuthenticator;
using Melsano.CrossAuthenticator.Otp;
using Melsano.CrossAuthenticator.Xam;

namespace Melsano.WebPkiApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountViewCell : ViewCell
    {
        protected AccountItem AccountItem => BindingContext as AccountItem;
        protected ObservableOtpToken ObservableOtpToken;


        public AccountViewCell()
        {
            InitializeComponent();
        }

        protected async override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (AccountItem == null) return;

            IssuerSpan.Text = AccountItem.Account.Issuer;
            UserSpan.Text = " (" + AccountItem.Account.User + ")";


            // Stop the previous account's token first so its callbacks stop writing into this cell
            // once it is bound to another account.
            if (ObservableOtpToken != null) ObservableOtpToken.Stop();
            ObservableOtpToken = await ObservableOtpToken.CreateAsync(AccountItem.Account);
            ObservableOtpToken.OnChange = onChange;
            ObservableOtpToken.Start();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (ObservableOtpToken != null) ObservableOtpToken.Start();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (ObservableOtpToken != null) ObservableOtpToken.Stop();
        }

        private void onChange(string code, TimeSpan nextUpdate)
        {
            // Label and progress bar updates are queued onto the main thread.
            Device.BeginInvokeOnMainThread(() => {
                // Re-read the binding context because the cell may have lost its account before
                // the queued action runs.
                var account = AccountItem;
                if(account != null)
                {
                    LabelCode.Text = formatCode(code, " ");

                    // With 12 s left of a 30 s period, the bar starts at 0.4 and animates to zero
                    // over 12000 ms.
                    RemainingTimeProgressBar.Progress = nextUpdate.TotalSeconds / account.Account.Period.TotalSeconds;
                    RemainingTimeProgressBar.ProgressTo(0, (uint)nextUpdate.TotalMilliseconds, Easing.Linear);
                }
            });
        }

        private string formatCode(string code, string separator = " ")
        {
            // "123456" becomes "123 456", and nine digits become "123 456 789".
            switch (code.Length)
            {
                case 4:
                case 6:
                case 8:
                    return code.Insert(code.Length / 2, separator);
                case 9:
                    code = code.Insert(3, separator);
                    // After the first insert, the second group starts at 3 + 3 + the separator
                    // length.
                    return code.Insert(3 + 3 + separator.Length, separator);
                default:
                    return code;
            }
        }

    }
}
