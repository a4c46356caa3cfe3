using Melsano.DataAnnotations;

namespace Melsano.Signer.Api
{
    /// <summary>
    /// Defines the several kind of  positioning mode in a document.  
    /// </summary>
    [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
    public enum AutomaticSignaturePositioningModes
    {
        /// <summary>
        /// Signature mode disabled.  
        /// </summary>
        [Code("APND")]
        Disabled = 1,

        /// <summary>
        /// New page at end of document to position the signatures.
        /// </summary>
        [Code("APFN")]
        Footnote = 2,

        /// <summary>
        /// Signature block will be drawn at position defined in company settings. 
        /// </summary>
        [Code("APSH")]
        SignatureSheet = 3,
        // Members the site uses that this version lacked (appended).
        None
    }
}
