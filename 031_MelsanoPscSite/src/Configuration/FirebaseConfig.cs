/*
 * Holds Firebase settings and, through extension methods, decides which Firebase features are
 * active. Everything hinges on IsConfigured: without a ProjectNumber, App Check and Cloud
 * Messaging report disabled whatever their own switches say. Both push-notification checks build
 * on the Cloud Messaging check.
 */
using System;
using Melsano.Psc.Site.Configuration;

namespace Melsano.Psc.Site.Configuration
{
    public class FirebaseConfig
    {
        public bool AppCheckDisabled { get; set; }
        public bool CloudMessagingDisabled { get; set; }

        
        public string ProjectNumber { get; set; }

        public string AppCheckEndpoint { get; set; } = "https://firebaseappcheck.googleapis.com/";
        /// <summary>
        /// The URI is parsed anew on every read, and a value that is not an absolute URI makes the
        /// Uri constructor throw.
        /// </summary>
        public Uri AppCheckEndpointUri 
        {
            get 
            { 
                return new Uri(this.AppCheckEndpoint); 
            }
        }

        public string ServiceAccountJsonBlobName { get; set; } = "service-account.json";
        public string ServiceAccountJsonStorageFolder { get; set; } = "firebase";

        public bool DisablePushNotificationsForCertificateReminders { get; set; }
        public bool DisablePushNotificationsForPendingSignatures { get; set; }
    }

    public static class FirebaseConfigExtensions
    {
        public static bool IsConfigured(this FirebaseConfig options)
        {
            return !string.IsNullOrEmpty(options.ProjectNumber);
        }

        public static bool IsAppCheckEnabled(this FirebaseConfig options)
        {
            return !options.AppCheckDisabled && options.IsConfigured();
        }

        public static bool IsCloudMessagingEnabled(this FirebaseConfig options)
        {
            return !options.CloudMessagingDisabled && options.IsConfigured();
        }

        /// <summary>
        /// True only when messaging is enabled and the reminder opt-out is false. For example, a
        /// set ProjectNumber with CloudMessagingDisabled true yields false.
        /// </summary>
        public static bool CreatePushNotificationForCertificateReminders(this FirebaseConfig options)
        {
            return options.IsCloudMessagingEnabled() && !options.DisablePushNotificationsForCertificateReminders;
        }

        public static bool CreatePushNotificationForPendingSignatures(this FirebaseConfig options)
        {
            return options.IsCloudMessagingEnabled() && !options.DisablePushNotificationsForPendingSignatures; 
        }
    }
}
