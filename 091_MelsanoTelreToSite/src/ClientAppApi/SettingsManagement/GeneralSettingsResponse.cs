/*
 * Returns a subscription's general settings; the flag and the day count are nullable, unlike the
 * defaults in GeneralSettingsConfigurationResponse.
 */
using Melsano.TelreTo.Api.SecurityContext;

namespace Melsano.TelreTo.Site.ClientAppApi.SettingsManagement
{
    public class GeneralSettingsResponse
    {
        public SecurityContextSummary DefaultSecurityContext { get; set; }
        public bool? IgnoreRevocationStatusUnknownByDefault { get; set; }
        public int? MinDaysToExtendArchivalSignature { get; set; }
    }
}
