using System.Collections.Generic;

namespace Melsano.Signer.Api.Settings
{
    /// <summary>
    /// ConsentVersion is free text with no format checked here. TrackingExcludedPaths is null when
    /// unset.
    /// </summary>
    public class LegalConfigModel
    {
        /// <summary>
        ///  Define if you can edit the legal Privity, Privacy, and TermsOfUse pages
        /// </summary>
        public bool EnablePages { get; set; }

        /// <summary>
        /// Define if you can use cookie consent tool or not
        /// </summary>
        public bool EnableCookieConsent { get; set; }

        /// <summary>
        /// Cookie consent version
        /// </summary>
        public string ConsentVersion { get; set; }

        /// <summary>
        /// List of excluded routes from tracking
        /// </summary>
        public List<string> TrackingExcludedPaths { get; set; }
    }
}
