using Newtonsoft.Json;

namespace Melsano.TelreTo.Site.Classes.FortFace;

/// <summary>
/// Everything the FortFace server read off an identification document.
/// </summary>
public class FortFaceServerDocumentOcr {
	/// <summary>
	/// The main data recognized from the identification document, keyed by field name.
	/// </summary>
	[JsonProperty("main_fields")]
	public Dictionary<string, string>? MainFields { get; set; }

	/// <summary>
	/// Additional data recognized from the identification document, keyed by field name.
	/// </summary>
	[JsonProperty("additional_fields")]
	public Dictionary<string, string>? AdditionalFields { get; set; }
}
