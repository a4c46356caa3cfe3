/*
 * Main menu page that sends menu taps to feature pages and acts on scanned QR codes. When the page
 * appears, it hands off to the notification service if the app was launched from a push. Selecting
 * a menu item clears the selection, then either starts the scanner or pushes the matching page.
 * The scanner routine tests the scanned text against recognizers in a fixed order and acts on the
 * first match. Codes caught only by the unknown-action checks prompt the user to update through
 * the platform store, and anything else is logged and reported as unknown.
 */
using System;

using Melsano.WebPkiApp.Base.Services;

using Melsano.Cloud.Api.Commons.V1;

using Melsano.Amplia.Api.QRCodes;
using Melsano.Signer.Api.QRCode;
using Melsano.Signer.Api.Objects;

using Melsano.CrossAuthenticator.QRCode;

using Melsano.CrossPki.PKCS11;

using Melsano.WebPkiApp.Models;
using Melsano.WebPkiApp.Services;
using Melsano.WebPkiApp.ViewModels;

using Melsano.WebPkiApp.QRCode;

using Melsano.WebPkiApp.Resx;

using Microsoft.AppCenter.Analytics;

using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Melsano.Xam.XLogger;

namespace Melsano.WebPkiApp.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPage : ContentPage
    {
        public MainMenuPage()
        {
            InitializeComponent();
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            Logger.Debug("Enter MainMenu page");

            // Checked on every appearance, so the hand-off runs again if the page reappears while
            // the flag is still set.
            if (NotificationService.LaunchedFromPush)
            {
                NotificationService.Instance.HandleLaunchFromNotification();
            }
        }



        async void MenuListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is MainMenuItem item)
            {
                var feature = item.Feature;

                // Clearing the selection lets the same item be tapped again, since ItemSelected
                // fires only when the selection changes. It also raises this handler again with a
                // null item, which the pattern match above ignores.
                MenuListView.SelectedItem = null;

                switch (feature)
                {
                    case MenuFeatures.ScanQRCode:
                        // Not awaited, because the method is async void. The handler returns at
                        // once, and any exception from the scan surfaces outside this handler.
                        RunQRCodeScannerAsync();
                        break;

                    case MenuFeatures.MyCertificates:
                        await Navigation.PushAsync(new CertificatesPage());
                        break;

                    case MenuFeatures.Computers:
                        await Navigation.PushAsync(new ComputersPage());
                        break;

                    case MenuFeatures.Authenticator:
                        // Passes null here, whereas the scanner path passes a parsed OTP code to
                        // the same page.
                        await Navigation.PushAsync(new AuthAccountsPage(null));
                        break;

                    case MenuFeatures.Signer:
                        await Navigation.PushAsync(new SignerPage());
                        break;
                }
            }
        }


        /// <summary>
        /// Static, so it navigates and shows alerts through Shell.Current rather than through a
        /// page instance.
        /// </summary>
        public static async void RunQRCodeScannerAsync()
        {
            var qrCode = await QRCodeScanner.ScanCodeAsync();

            // A null result means nothing was scanned, and the method does nothing.
            if (qrCode == null)
            {
                return;
            }

            // Order matters. The specific recognizers run before the generic URL check and the
            // unknown-action checks, so a code matched earlier never reaches the update prompt.
            if (ExternalIntegration.IsImportPkcs12Code(qrCode))
            {
                await CertificateService.ImportPkcs12(qrCode);
                return;
            }

            if (ExternalIntegration.IsAddComputerCode(qrCode))
            {
                await Shell.Current.Navigation.PushAsync(new ComputersPage(qrCode));
                return;
            }

            if (ExternalIntegration.IsGenerateCertificateCode(qrCode, out CertificateIssueQRCodeData certificateIssueData))
            {
                await Shell.Current.Navigation.PushAsync(new IssueCertificatePage(certificateIssueData.Endpoint, certificateIssueData.Secret, null));
                return;
            }

            if (ExternalIntegration.IsSignerCode(qrCode, out Melsano.Signer.Api.QRCode.QRCodeData qrCodeData))
            {
                await Shell.Current.Navigation.PushAsync(new SignerPage(qrCodeData));
                return;
            }

            // Any absolute URI whose path matches the signer validation pattern opens the signer
            // with the full URI. The (string) cast on null selects the constructor overload taking
            // a string.
            if (Uri.TryCreate(qrCode, UriKind.Absolute, out Uri uri))
            {
                if (ExternalIntegration.SignerValidatePath.IsMatch(uri.AbsolutePath))
                {
                    await Shell.Current.Navigation.PushAsync(new SignerPage(uri.AbsoluteUri, (string)null));
                    return;
                }
            }

            if (ExternalIntegration.IsOtpAuthenticatorCode(qrCode, out OtpQRCode otpQRCode))
            {
                await Shell.Current.Navigation.PushAsync(new AuthAccountsPage(otpQRCode));
                return;
            }

            // Codes matched here get an update prompt instead of the unknown-code error.
            // Cancelling the dialog ends the method.
            if (ExternalIntegration.IsSignerCodeUnknownAction(qrCode) || ExternalIntegration.IsGenerateCertificateUnknownAction(qrCode))
            {
                if (!await Shell.Current.DisplayAlert(
                    DialogResources.UpdateApp,
                    DialogResources.MakeSureAppIsUpToDate,
                    DialogResources.Ok,
                    DialogResources.Cancel))
                {
                    return;
                }

                // On Android the market: scheme is tried first, and the web store link only if
                // that fails. If both fail, it logs a warning and stops.
                if (DeviceInfo.Platform == DevicePlatform.Android && !await Launcher.TryOpenAsync("market://details?id=" + AppInfo.PackageName))
                {
                    if (!await Launcher.TryOpenAsync("https://play.google.com/store/apps/details?id=" + AppInfo.PackageName))
                    {
                        Logger.Warn("Could not launch Play Store for app update");
                        return;
                    }
                }

                // On iOS the App Store link is tried once, and failure only logs. On other
                // platforms neither branch runs, so the method just returns.
                if (DeviceInfo.Platform == DevicePlatform.iOS && !await Launcher.TryOpenAsync("https://itunes.apple.com/app/" + WebPkiAppConfig.AppStoreId))
                {
                    Logger.Warn("Could not launch App Store for app update");
                }

                return;
            }

            // Reached only when no recognizer matched. The raw code text is written to the log
            // before the error alert.
            Logger.Error($"Unknwon qr code: {qrCode}");
            await Shell.Current.DisplayAlert(DialogResources.Error, DialogResources.UnknownQRCode, DialogResources.Ok);
        }


        async void Info_Clicked(object sender, System.EventArgs e)
        {
            await Shell.Current.Navigation.PushAsync(new InfoPage());
        }
    }
}
