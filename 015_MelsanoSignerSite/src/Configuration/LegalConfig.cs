/*
 * Turns on the legal pages and cookie consent, and lists paths left out of tracking.
 */
namespace Melsano.Signer.Site.Configuration
{
    public class LegalConfig
    {
        public bool EnablePages { get; set; }
        public bool EnableCookieConsent { get; set; }
        public string ConsentVersion { get; set; }
        public List<string> TrackingExcludedPaths { get; set; }
    }
}
