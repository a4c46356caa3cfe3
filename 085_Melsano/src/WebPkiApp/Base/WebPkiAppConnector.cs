using System;
using System.Collections.Generic;

namespace Melsano.WebPkiApp.Base
{
    /// <summary>
    /// Static settings, texts and callbacks that the host app fills in before use. Every value here
    /// is shared process-wide.
    /// </summary>
    public static class WebPkiAppConnector
    {
        /// <summary>
        /// Every settable member starts as null or false until the host sets it.
        /// </summary>
        public static class Configuration
        {
            /// <summary>
            /// Fixed, get-only file name, so every build uses the same local database file.
            /// </summary>
            internal static string AppDatabaseName { get; } = "WebPKI.db3";
            /// <summary>
            /// The name of the app that is shown in computers page.
            /// For example, save it as Hub.
            /// </summary>
            public static string AppName { get; set; }

            /// <summary>
            /// The address of the api to consult certificates on web page.
            /// For example, save it as mycompany.com/cloud/api/certificates/me
            /// </summary>
            public static string CloudClientAddress { get; set; }

            /// <summary>
            /// Address of the signature cloud server api.
            /// </summary>
            public static string IslaAddress { get; set; }

            /// <summary>
            /// Access Token used by Isla server to authenticate requests
            /// </summary>
            public static string IslaAccessKey { get; set; }

            /// <summary>
            /// If true, validation for sent Geolocation in Isla Device Info is mandatory
            /// </summary>
            public static bool IslaGeoLocationMandatory { get; set; }

            /// <summary>
            /// Adds domains whitelist from where WebPKI apps can run.
            /// Add a domain name to the list
            /// MAX: 30
            /// </summary>
            public static List<string> DomainsWhitelist { get; set; }
            
        }
        /// <summary>
        /// Localized texts supplied by the host. Each stays null until set, so the host must assign
        /// every text shown.
        /// </summary>
        public static class Resources
        {
            public static string OkGoToSettigns { get; set; }

            public static string StorageRequired { get; set; }

            public static string CameraRequired { get; set; }

            public static string LocationRequired { get; set; }

            public static string Cancel { get; set; }

            public static string PendingSignature { get; set; }

            public static string Authorize { get; set; }

            public static string UsePassword { get; set; }

            public static string BiometricAuth { get; set; }

            public static string LastActivity { get; set; }

        }

        /// <summary>
        /// Callbacks the host registers. Both stay null until set, so invoking one unset throws
        /// NullReferenceException.
        /// </summary>
        public static class Actions
        {
            public static Action LaunchComputersPage { get; set; }

            /// <summary>
            /// Returns whether the host app is in the foreground.
            /// </summary>
            public static Func<bool> IsAppInForeground { get; set; }
        }
    }
}
