// Stand-in for the Plugin.FirebasePushNotification package (not served): the members the app's
// NotificationService calls. There is no push service here: the token is empty until a host or test
// sets one, and events fire only when raised through this stand-in.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }
        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data, string identifier = "", string type = "")
        {
            Data = data; Identifier = identifier; Type = type;
        }
        public IDictionary<string, object> Data { get; }
        public string Identifier { get; }
        public string Type { get; }
    }

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);
    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);
    public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);

    public interface IFirebasePushNotification
    {
        string Token { get; }
        Task<string> GetTokenAsync();
        void ClearAllNotifications();
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
        event FirebasePushNotificationResponseEventHandler OnNotificationAction;
        event FirebasePushNotificationDataEventHandler OnNotificationDeleted;
    }

    public class FirebasePushNotificationStandIn : IFirebasePushNotification
    {
        public string Token { get; set; }
        /// <summary>
        /// Returns the Token property as set, null until a host or test assigns it, rather than the
        /// registration token the plugin obtains from Firebase Cloud Messaging.
        /// </summary>
        public Task<string> GetTokenAsync() => Task.FromResult(Token);
        /// <summary>
        /// Does nothing in this stub, whereas the plugin removes the app's notifications from the
        /// device's tray.
        /// </summary>
        public void ClearAllNotifications() { }
        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
        public event FirebasePushNotificationResponseEventHandler OnNotificationAction;
        public event FirebasePushNotificationDataEventHandler OnNotificationDeleted;
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; set; } = new FirebasePushNotificationStandIn();
    }
}
