/*
 * Returned by GET api/settings/general/configuration with non-nullable defaults: the security
 * context summary, the revocation flag and the minimum days for extending archival signatures.
 */
using Melsano.TelreTo.Api.SecurityContext;
using Melsano.TelreTo.Site.Classes;

namespace Melsano.TelreTo.Site.ClientAppApi.SettingsManagement
{
    public class GeneralSettingsConfigurationResponse
    {
        public SecurityContextSummary DefaultSecurityContext { get; set; }
        public bool IgnoreRevocationStatusUnknownByDefault { get; set; }
        public int DefaultMinDaysToExtendArchivalSignature { get; set; }
    }
}
