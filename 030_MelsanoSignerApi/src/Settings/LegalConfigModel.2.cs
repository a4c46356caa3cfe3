/*
 * Legal settings: toggles for pages and cookie consent, the consent version, and paths excluded
 * from tracking.
 */
using System.Collections.Generic;

namespace Melsano.Signer.Api.Settings
{
    public class LegalConfigModel
    {
        public bool EnablePages { get; set; }

        public bool EnableCookieConsent { get; set; }

        public string ConsentVersion { get; set; }

        public List<string> TrackingExcludedPaths { get; set; }
    }
}
