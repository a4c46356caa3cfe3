using System;

namespace Melsano.Amplia.Api.Configuration
{
    /// <summary>
    /// Configuration for the Web PKI component on pages. Only License and Brand are consumed by
    /// that component; the app name and store URIs are display data for info messages and carry no
    /// effect on licensing.
    /// </summary>
    public class WebPkiConfig
    {
        /// <summary>
        /// Encrypted string containing the transformation of the page URL in the licensing server.
        /// </summary>
        public string License { get; set; }

        /// <summary>
        /// The brand to be used when applying the design. This value can be the project's client code or any other valid value registered in the licensing server.
        /// </summary>
        public string Brand { get; set; }

        /// <summary>
        /// The ClientUI application package name to be displayed on PKI services.
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// The iOS mobile app store URI to be displayed on info messages of PKI services.
        /// </summary>
        public Uri MobileIOSStoreUri { get; set; }

        /// <summary>
        /// The Android mobile app store URI to be displayed on info messages of PKI services.
        /// </summary>
        public Uri MobileAndroidStoreUri { get; set; }
    }
}
