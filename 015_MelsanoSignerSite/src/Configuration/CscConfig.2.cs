using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Site.Configuration
{
    public class CscConfig
    {
        /// <summary>
        /// Indicates whether CSC integration is globally enabled. This acts as a master switch for all CSC-related functionality.
        /// </summary>
        public bool Enabled { get; set; }

        public bool DangerousAcceptAnyServerCertificates { get; set; }

        /// <summary>
        /// True when any service sets a non-empty thumbprint; false when Services is null or empty.
        /// </summary>
        public bool UsePinnedServerCertificates => Services != null && Services.Values.Any(s => !string.IsNullOrEmpty(s.ServerCertificateThumbprint));

        /// <summary>
        /// Keyed by a service identifier; may be null when the section is absent.
        /// </summary>
        public Dictionary<string, CscServiceConfig> Services { get; set; }
    }
}
