/*
 * Exposes the Android application's package name as the bundle identifier on this platform.
 */
namespace Melsano.CrossPki
{
    static class AppInfo
    {
        public static string BundleId
        {
            get
            {
                return Android.App.Application.Context.PackageName;
            }
        }
    }
}
