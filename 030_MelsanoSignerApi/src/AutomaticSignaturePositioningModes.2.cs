/*
 * Lists the automatic signature positioning modes, each carrying a short code attribute.
 */
using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Signer.Api
{
	/// <summary>
	/// Serialized to and from JSON by member name rather than by number.
	/// </summary>
	[JsonConverter(typeof(StringEnumConverter))]
	public enum AutomaticSignaturePositioningModes
    {
        [Code("APND")]
        Disabled = 1,

        [Code("APFN")]
        Footnote = 2,

        [Code("APSH")]
        SignatureSheet = 3
    }
}
