/*
 * Holds app-wide constants and endpoints, and through Init copies startup settings into the shared
 * CrossPkiConfig and WebPkiAppConnector static configuration. Init sets the authentication timeout
 * and starts App Center only if a key was assigned. It then fills the connector with the app name,
 * service addresses, access key, localized dialog text and two callbacks. AppCenterKey has to be
 * set before Init runs for analytics and crash reporting to start.
 */
using System;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Melsano.CrossPki;
using Melsano.WebPkiApp.Base;
using Melsano.WebPkiApp.Resx;
using Melsano.WebPkiApp.Views;
using Xamarin.Forms;

namespace Melsano.WebPkiApp
{
    public static class WebPkiAppConfig
    {
        public const string AppName = 
            "Web PKI";

        public static string AppStoreId { get; } =
            "YOUR_APP_STORE_ID";

        public const string VendorCode = 
            "lcn";

        /// <summary>
        /// This key has no default value, and Init reads it only once, so assigning it after Init
        /// does not start App Center.
        /// </summary>
        public static string AppCenterKey { get; set;}
            

        public static string AppHashKey { get; set; } = 
            null;        

        public static string DefaultSignerUrl { get; } =
            "https://signing-portal.example/";

        public static string ComputerConnectTutorial { get; } =
            "https://static-files.example/webpki/pairing.gif";

        public static void Init()
        {
            // The user authentication timeout is set to two minutes.
            CrossPkiConfig.UserAuthenticationTimeout = TimeSpan.FromSeconds(120);

            // A null or empty key skips App Center entirely, so neither Analytics nor Crashes is
            // started.
            if (!string.IsNullOrEmpty(AppCenterKey))
            {
                AppCenter.Start
                    (AppCenterKey, typeof(Analytics), typeof(Crashes));
            }

            /*
             * Inicialização da classe WebPkiAppConnector para fornecer algumas
             * configurações como chaves de acesso e algumas textos em diferentes
             * idiomas.
             */
            WebPkiAppConnector.Configuration.AppName
                = AppName;

            // CloudClient
            WebPkiAppConnector.Configuration.CloudClientAddress
                = "https://api-one.example/";
            

            // Isla RT
            WebPkiAppConnector.Configuration.IslaAddress
                = "https://api-two.example/";

            WebPkiAppConnector.Configuration.IslaAccessKey
                = "YOUR_ISLA_ACCESS_KEY";

            // The resource strings are copied once when Init runs, so a later change of language
            // is not picked up unless Init runs again.
            WebPkiAppConnector.Resources.Authorize
                = DialogResources.Authorize;

            WebPkiAppConnector.Resources.BiometricAuth
                = DialogResources.BiometricAuth;

            WebPkiAppConnector.Resources.CameraRequired
                = DialogResources.CameraRequired;

            WebPkiAppConnector.Resources.Cancel
                = DialogResources.Cancel;

            // Unlike the other dialog texts, this string comes from AppResources rather than
            // DialogResources.
            WebPkiAppConnector.Resources.LastActivity
                = AppResources.LastActivity;

            WebPkiAppConnector.Resources.LocationRequired
                = DialogResources.LocationRequired;

            WebPkiAppConnector.Resources.OkGoToSettigns
                = DialogResources.OkGoToSettigns;

            WebPkiAppConnector.Resources.PendingSignature    
                = DialogResources.PendingSignature;
            
            WebPkiAppConnector.Resources.StorageRequired
                = DialogResources.StorageRequired;

            WebPkiAppConnector.Resources.UsePassword
                = DialogResources.UsePassword;

            // The lambda reads App.IsInForeground on every call, so the connector sees the current
            // state rather than a value captured at Init.
            WebPkiAppConnector.Actions.IsAppInForeground = 
                () =>
                {
                    return App.IsInForeground;
                };

            WebPkiAppConnector.Actions.LaunchComputersPage =
               () =>
               {
                   // PushAsync is not awaited, so the callback returns at once. It relies on
                   // Shell.Current being set when it is invoked.
                   Shell.Current.Navigation.PushAsync(new ComputersPage());
               };
        }
    }
}
