/*
 * Android application entry point that, when the process starts, sets up Firebase push
 * notifications with an Android-specific handler.
 */
using Android.App;
using Android.Runtime;
using Melsano.WebPkiApp.Base;
using Plugin.FirebasePushNotification;

namespace Melsano.WebPkiApp.Droid
{
    //You can specify additional application information in this attribute
    [Application]
    public class MainApplication : Application
    {
        public const string Label = "Web PKI";
        public const string Icon = "@mipmap/ic_launcher";

        public MainApplication(System.IntPtr handle, JniHandleOwnership transer)
          :base(handle, transer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();

            // A Firebase ID failure recorded in Settings by an earlier run decides the third
            // argument passed to Initialize.
            bool isProcessRecreate = Settings.HadFirebaseIdFailure;

            FirebasePushNotificationManager.Initialize(this, new Services.DroidPushNotificationHandler(), isProcessRecreate, true, true);
        }
    }
}
