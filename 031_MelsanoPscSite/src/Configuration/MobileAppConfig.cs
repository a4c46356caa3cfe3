/*
 * Holds mobile app identity and store settings, with getters that derive store addresses when none
 * is configured.
 */
namespace Melsano.Psc.Site.Configuration
{
    public class MobileAppConfig
    {
        public string Name { get; set; } = "MelsanoID";
        public string VendorCode { get; set; } = "lcn";
        public string MinVersion { get; set; } = "1.1.5";
        public string IOSAppId { get; set; } = "IOS_APP_ID";
        public string AndroidAppId { get; set; } = "ANDROID_APP_ID";

        [System.Obsolete("Use GetIOSStoreUrl() instead")]
        public string IOSStoreUrl { get; set; }
        [System.Obsolete("Use GetAndroidStoreUrl() instead")]
        public string AndroidStoreUrl { get; set; }

        /// <summary>
        /// An explicit IOSStoreUrl wins; otherwise the app id is appended to the fixed store base,
        /// and null comes back when both are empty. With the defaults, an address is built from the
        /// IOS_APP_ID value.
        /// </summary>
        public string GetIOSStoreUrl()
        {
            if (string.IsNullOrEmpty(IOSStoreUrl))
            {
                return string.IsNullOrEmpty(IOSAppId) ? null : "https://itunes.apple.com/app/" + IOSAppId;
            }
            return IOSStoreUrl;
        }

        public string GetAndroidStoreUrl()
        {
            if (string.IsNullOrEmpty(AndroidStoreUrl))
            {
                return string.IsNullOrEmpty(AndroidAppId) ? null : "https://play.google.com/store/apps/details?id=" + AndroidAppId;
            }
            return AndroidStoreUrl;
        }
    }
}
