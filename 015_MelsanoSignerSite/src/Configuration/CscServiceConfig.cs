/*
 * Settings for one CSC service: display name, endpoint, client credentials, badge URL and an
 * optional pinned server certificate thumbprint.
 */
using System;

namespace Melsano.Signer.Site.Configuration
{
    public class CscServiceConfig
    {
        public string FriendlyName { get; set; }
        public Uri Endpoint { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public Uri BadgeUrl { get; set; }
        public string ServerCertificateThumbprint { get; set; }
    }
}
