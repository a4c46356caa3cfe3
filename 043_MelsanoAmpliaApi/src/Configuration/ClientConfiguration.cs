using System;

namespace Melsano.Amplia.Api.Configuration
{
    /// <summary>
    /// Provides information about the configuration of the client requesting it.
    /// </summary>
    public class ClientConfiguration
    {
        /// <summary>
        /// Configures whether SMS Authentication is enabled or not
        /// </summary>
        public bool SmsEnabled { get; set; }
        
        /// <summary>
        /// The ClientUI application name to be displayed on PKI services.
        /// </summary>
        public string MobileAppName { get; set; }

        /// <summary>
        /// The iOS mobile app store URI to be displayed on info messages of PKI services.
        /// </summary>
        public Uri MobileAppIOSStoreUri { get; set; }
        
        /// <summary>
        /// The Android mobile app store URI to be displayed on info messages of PKI services.
        /// </summary>
        public Uri MobileAppAndroidStoreUri { get; set; }

        /// <summary>
        /// If True, user will be able to create orders using BasicOrder
        /// </summary>
        public bool BasicOrderCreationEnabled { get; set; }
        
        /// <summary>
        /// If True, user will be able to create orders using UserOrder
        /// </summary>
        public bool UserOrderCreationEnabled { get; set; }
        
        /// <summary>
        /// If True, Amplia branding is hidden from pages
        /// </summary>
        public bool HidePoweredBy { get; set; }

        /// <summary>
        /// Default format of certificates to be issued
        /// </summary>
        public CertificateFormats DefaultCertificateFormat { get; set; }
    }
}
