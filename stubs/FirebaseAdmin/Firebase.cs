// Stand-in for the FirebaseAdmin package (not served here): FirebaseApp, AppOptions and the Cloud
// Messaging types 031 uses. No message is ever delivered: SendAsync always throws, as Firebase
// cannot be reached from here.
using Google.Apis.Auth.OAuth2;

namespace FirebaseAdmin
{
    public sealed class AppOptions
    {
        public GoogleCredential Credential { get; set; }
    }

    public sealed class FirebaseApp
    {
        private static FirebaseApp defaultInstance;

        private FirebaseApp(AppOptions options) => Options = options;

        public AppOptions Options { get; }

        public static FirebaseApp DefaultInstance => defaultInstance;

        public static FirebaseApp Create(AppOptions options)
        {
            if (defaultInstance != null)
                throw new ArgumentException("The default FirebaseApp already exists.");
            return defaultInstance = new FirebaseApp(options);
        }
    }
}

namespace FirebaseAdmin.Messaging
{
    public sealed class Notification
    {
        public string Title { get; set; }
        public string Body { get; set; }
    }

    public sealed class AndroidNotification
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string Icon { get; set; }
    }

    public sealed class AndroidConfig
    {
        public AndroidNotification Notification { get; set; }
    }

    public sealed class Message
    {
        public string Token { get; set; }
        public Notification Notification { get; set; }
        public IReadOnlyDictionary<string, string> Data { get; set; }
        public AndroidConfig Android { get; set; }
    }

    public sealed class FirebaseMessaging
    {
        /// <summary>Null until the default FirebaseApp is created.</summary>
        public static FirebaseMessaging DefaultInstance => FirebaseApp.DefaultInstance == null ? null : new FirebaseMessaging();

        /// <summary>
        /// Unlike FirebaseAdmin, whose SendAsync sends the message to Firebase Cloud Messaging and
        /// returns the message id it assigns, this stub ignores the message and the cancellation
        /// token.
        /// </summary>
        public Task<string> SendAsync(Message message, CancellationToken cancellationToken = default)
            => throw new InvalidOperationException("Firebase Cloud Messaging cannot be reached (stand-in)");
    }
}
