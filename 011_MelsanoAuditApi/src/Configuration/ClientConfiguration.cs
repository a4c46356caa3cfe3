namespace Melsano.Audit.Api.Configuration
{
    /// <summary>
    /// AuditValidityDays is an int with no range check here. ScanAuthenticationMode reads as
    /// InventoryKey (0) when unset.
    /// </summary>
    public class ClientConfiguration
    {
        /// <summary>
        /// Controls the 'powered by' link at the top-right of the page.
        /// </summary>
        public bool HidePoweredBy { get; set; }

        /// <summary>
        /// The SiteVersion when the SPA was deployed.
        /// </summary>
        public string? SiteVersion { get; set; }

        /// <summary>
        /// The URL to download the latest windows scan app
        /// Null if not applicable.
        /// </summary>
        public string? ScanAppUrl { get; set; }

        /// <summary>
        /// How long workstation data is valid, before being considered stale.
        /// </summary>
        public int AuditValidityDays { get; set; }

        /// <summary>
        /// Which mode(s) that the scanner app will use to authenticate.
        /// </summary>
        public ScanAuthenticationModes ScanAuthenticationMode { get; set; }

    }
}
