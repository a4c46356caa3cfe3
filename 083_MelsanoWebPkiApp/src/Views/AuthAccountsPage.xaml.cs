/*
 * Shows the authenticator accounts held by the view model that the XAML sets as BindingContext. An
 * account from scanned QR data can be added at construction, and the list reloads each time the
 * page appears. Selecting an account asks for confirmation before removing it by id.
 */
using Melsano.CrossAuthenticator.QRCode;
using Melsano.CrossAuthenticator.Xam;
using Melsano.WebPkiApp.Resx;
using Melsano.WebPkiApp.ViewModels;
using Melsano.Xam.XLogger;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Microsoft.AppCenter.Analytics;

namespace Melsano.WebPkiApp.Views
{
  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class AuthAccountsPage : ContentPage
  {
    AccountsViewModel viewModel => BindingContext as AccountsViewModel;

    public AuthAccountsPage(OtpQRCode qrCodeData = null)
    {
      this.InitializeComponent();
      if (qrCodeData != null)
      {
        viewModel.AddAccountAsync(qrCodeData);
      }
    }

    protected override async void OnAppearing()
    {
      base.OnAppearing();
      // Reloads on every appearance, so changes made elsewhere show up when the user returns.
      await viewModel.RefreshAccountsAsync();
      Logger.Debug("Enter AuthAccount page");
    }

    async void AccountItems_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
      var token = e.SelectedItem as AccountItem;
      if (token != null)
      {
        if (await DisplayAlert(
          DialogResources.RemoveQuestion,
          String.Format(DialogResources.RemoveAuthenticatorAccount, token.Account.Issuer + " (" + token.Account.User + ")"),
          DialogResources.YesRemove,
          DialogResources.Cancel
        ))
        {
          await viewModel.RemoveAccountAsync(token.Account.Id);
        }
      }

      // Clearing the selection lets the same row be tapped again. It raises this handler once more
      // with a null item, which the check above skips.
      AccountItems.SelectedItem = null;
    }
  }
}
