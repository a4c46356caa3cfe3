/*
 * Runs the app's lifecycle. The constructor sets up version tracking, commands, configuration and
 * the shell. OnStart registers the device for notifications, either interactively with alerts and
 * a connection check or silently in the background. OnSleep and OnResume toggle IsInForeground and
 * message the computers page to stop or restart. Deep links are matched against issue-certificate,
 * signer and legacy patterns, and the first match either navigates to a page or shows a warning.
 */
using System;
using System.Threading.Tasks;
using Melsano.WebPkiApp.Base;
using Melsano.WebPkiApp.Base.Native;
using Melsano.WebPkiApp.Base.Services;
using Melsano.WebPkiApp.QRCode;
using Melsano.WebPkiApp.Resx;
using Melsano.WebPkiApp.Views;
using Melsano.Xam.Common;
using Melsano.Xam.XLogger;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Acr.UserDialogs;
using Xamarin.Essentials;
using Xamarin.Forms;

using Shell = Xamarin.Forms.Shell;

namespace Melsano.WebPkiApp
{
    public partial class App
    {
        /// <summary>
        /// Set true on start and resume and false on sleep; static so other code can read it
        /// without holding the App instance.
        /// </summary>
        public static bool IsInForeground { get; private set; }

        public App()
        {
            InitializeComponent();

            VersionTracking.Track();
#pragma warning disable RETURN0031 // Remove unnecessary object creation
            // The instance is discarded, so only whatever its constructor does matters here.
            new Commands();
#pragma warning restore RETURN0031 // Remove unnecessary object creation

            WebPkiAppConfig.Init();

            MainPage = new AppShell();
        }

        protected override async void OnStart()
        {
            Logger.Debug("App start");
            IsInForeground = true;

            Shell.SetTabBarIsVisible(this, false);

            // If Settings.Initialized is false, the welcome alert is awaited first and
            // registration runs with the loading dialog and connection check. Otherwise
            // registration runs silently and is not awaited, so OnStart returns at once.
            if (!Settings.Initialized)
            {
                await Shell.Current.DisplayAlert(DialogResources.Welcome,
                    DialogResources.WelcomeEnableNotification,
                    DialogResources.Ok);

                await CheckConnectionAndRegister(false);
            }
            else
                CheckConnectionAndRegister(true);
        }

        protected override void OnSleep()
        {
            Logger.Debug("App sleep");
            IsInForeground = false;

            MessagingCenter.Send(this, ComputersPage.StopMessage);
        }

        protected override void OnResume()
        {
            Logger.Debug("App resume");
            IsInForeground = true;

            // Restarts only when the page is visible, pairing with the stop message sent in
            // OnSleep.
            if (ComputersPage.IsComputersPageVisible)
                MessagingCenter.Send(this, ComputersPage.RestartMessage);
        }

        public bool OnAppLinkRequestReceivedIOSWorkaround(Uri uri)
        {
            // Returns whether the URI was handled, for a platform caller; OnAppLinkRequestReceived
            // ignores that result.
            return OpenDeepLinkOverride(uri);
        }

        protected override void OnAppLinkRequestReceived(Uri uri)
        {
            OpenDeepLinkOverride(uri);
            base.OnAppLinkRequestReceived(uri);
        }

        internal bool OpenDeepLinkOverride(Uri uri)
        {
            Logger.Info($"Deep linking: {uri.AbsoluteUri}");

            // Patterns are tried in this order and the first match wins; a URI matching none does
            // nothing and returns false.
            if (ExternalIntegration.IsIssueCertificateDeepLink(uri, out var issuePars))
            {
                // PushAsync is not awaited, so true is returned as soon as navigation is started.
                Shell.Current.Navigation.PushAsync(new IssueCertificatePage(issuePars.Endpoint, issuePars.Secret, issuePars.ReturnUri));
                return true;
            }
            if (ExternalIntegration.IsSignerDeepLink(uri, out var computerName, out var pinifyId))
            {
                Shell.Current.Navigation.PushAsync(new SignerPage(computerName, pinifyId));
                return true;
            }
            if (ExternalIntegration.IsLegacyWebPkiIntegration(uri, out var appName))
            {
                Shell.Current.DisplayAlert(DialogResources.Warning, 
                    string.Format(DialogResources.LegacyWebPkiIntegration, appName),
                    DialogResources.Ok);
                return true;
            }
            return false;
        }

        private async Task CheckConnectionAndRegister(bool silent = false)
        {
            // Silent mode skips both the loading dialog and the connectivity check.
            if (!silent)
            {
                UserDialogs.Instance.ShowLoading(DialogResources.Connecting);
                var hasConnection = await NotificationService.Instance.HasConnection();
                if (!hasConnection)
                {
                    UserDialogs.Instance.HideLoading();
                    await Shell.Current.DisplayAlert(DialogResources.NoConnection,
                        DialogResources.NoConnectionMessage,
                        DialogResources.Ok);

                    // With no connection, listeners are not started and no registration is
                    // attempted.
                    return;
                }
            }

            var notificationEnabled = NotificationService.Instance.CheckNotificationsEnabled();
            Logger.Debug($"Notifications Enabled: {notificationEnabled}");

            NotificationService.Instance.StartListeners();

            // Registration starts in both modes but is awaited only when not silent, followed by a
            // one-second pause before the loading dialog is hidden.
            var taskRegister = RegisterDevice();
            if (!silent)
            {
                await taskRegister;

                await Task.Delay(TimeSpan.FromSeconds(1));

                UserDialogs.Instance.HideLoading();
            }
        }

        private async Task RegisterDevice()
        {
            var count = 0;
            // Up to two rounds, each trying a normal call and then the fallback
            // CreateOrUpdateDeviceAsync(true). That makes at most four calls, stopping at the
            // first success; failures are only logged and never rethrown.
            while (++count <= 2)
            {
                try
                {
                    await NotificationService.Instance.CreateOrUpdateDeviceAsync();
                    Logger.Debug($"Registered device ({count})");
                    break;
                }
                catch (System.Exception e)
                {
                    try
                    {
                        Logger.Error(e, $"Error on create/update device ({count})");

                        await NotificationService.Instance.CreateOrUpdateDeviceAsync(true);
                        Logger.Debug($"Registered device on FALLBACK ({count})");
                        break;
                    }
                    catch (System.Exception e2)
                    {
                        Logger.Error(e2, $"Error on create/update device FALLBACK ({count})");
                    }
                }
            }
        }
    }
}
