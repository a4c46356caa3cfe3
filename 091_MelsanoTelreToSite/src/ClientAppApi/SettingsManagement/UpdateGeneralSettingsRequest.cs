/*
 * Carries a PUT api/settings/general update; the security context is sent only as an id, while the
 * response carries a SecurityContextSummary.
 */
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.SettingsManagement
{
    public class UpdateGeneralSettingsRequest
    {
        public Guid? DefaultSecurityContextId { get; set; }
        public bool? IgnoreRevocationStatusUnknownByDefault { get; set; }
        public int? MinDaysToExtendArchivalSignature { get; set; }
    }
}
