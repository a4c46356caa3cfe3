/*
 * Hosts a signer website in a web view, with back, forward, refresh, favorite and close controls.
 * The three constructors differ only in how they choose the start URL: from QR code data, from an
 * explicit URL plus optional cookies, or from the saved favorite with a configured default as
 * fallback. Each constructor runs commonInitializeComponent first, which hides the shell bars and
 * subscribes updateControls to the web view's Navigated event. CurrentUrl is set alongside Source
 * so that FavoriteTapped can later save the current address.
 */
using Melsano.Signer.Api;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Melsano.WebPkiApp.Base;
using Melsano.WebPkiApp.Resx;
using Melsano.WebPkiApp.Base.Models;
using Melsano.Xam.XLogger;
using System.Collections.Generic;

namespace Melsano.WebPkiApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignerPage : ContentPage
    {
        /// <summary>
        /// When true, closing pops just this page; otherwise navigation returns to the root.
        /// </summary>
        public bool HasParentTab { get; set; }

        public SignerPage(Signer.Api.QRCode.QRCodeData data)
        {
            commonInitializeComponent();

            var url = data.Uri.AbsoluteUri;

            // Only POSTReport QR codes overwrite the saved favorite; other types just open the
            // URL.
            if(data.Type == Signer.Api.QRCode.QRCodeTypes.POSTReport)
            {
                Settings.FavoriteSignerUrl = url;
            }
            WebView.CurrentUrl = url;
            WebView.Source = url;
        }

        public SignerPage(string url , string rawCookies = null)
        {
            commonInitializeComponent();

            // Cookies are queued only when parsing succeeds and yields at least one cookie.
            if (WebViewUtil.TryParseCookies(rawCookies, out List<CookieModel> cookies) 
                && cookies.Any())
            {
                WebView.CookiesToLoad = (url, cookies);
            }

            WebView.CurrentUrl = url;
            WebView.Source = url;
        }

        public SignerPage()
        {
            commonInitializeComponent();

            var url = string.IsNullOrEmpty(Settings.FavoriteSignerUrl) ? WebPkiAppConfig.DefaultSignerUrl : Settings.FavoriteSignerUrl;

            WebView.CurrentUrl = url;
            WebView.Source = url;
        }

        private void commonInitializeComponent()
        {
            InitializeComponent();

            Shell.SetTabBarIsVisible(this, false);
            Shell.SetNavBarIsVisible(this, false);

            WebView.Navigated += (c,e) => updateControls();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            Logger.Debug("Enter Signer page");
            updateControls();
        }

        private void BackTapped(object sender, EventArgs e)
        {
            // The Navigated handler refreshes the buttons again once the back navigation finishes.
            updateControls();
            WebView.GoBack();
        }

        private void ForwardTapped(object sender, EventArgs e)
        {
            updateControls();
            WebView.GoForward();
        }
        
        private void RefreshTapped(object sender, EventArgs e)
        {
            WebView.Reload();
            updateControls();
        }

        private async void FavoriteTapped(object sender, EventArgs e)
        {
            var confirmation = await Shell.Current.DisplayAlert(DialogResources.SetFavoriteSigner, string.Empty , DialogResources.Yes, DialogResources.No);

            // Needs both a Yes answer and an absolute URL; a relative or malformed CurrentUrl
            // leaves the favorite unchanged.
            if (confirmation && Uri.TryCreate(WebView.CurrentUrl, UriKind.Absolute, out var signerUri))
            {
                Settings.FavoriteSignerUrl = signerUri.AbsoluteUri;
            }
        }

        private void CloseTapped(object sender, EventArgs e)
        {
            if(HasParentTab)
            {
                Shell.Current.Navigation.PopAsync();
            }
            else
            {
                Shell.Current.Navigation.PopToRootAsync();
            }
        }

        private void updateControls()
        {
            // Button state is posted to the main thread, so this can be called from any handler.
            Device.BeginInvokeOnMainThread(
            () => {
                BackButton.IsEnabled = WebView.CanGoBack;
                ForwardButton.IsEnabled = WebView.CanGoForward;
            });
        }
    }
}
