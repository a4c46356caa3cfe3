using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Written to JSON by member name; numbering starts at 1, so zero matches no member.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum NotarizationStatus
{
	/// <summary>
	/// Notarization is in progress.
	/// </summary>
	[Code("PEN")]
	Pending = 1,
	/// <summary>
	/// Document was notarized. No similar documents are true if this value is returned.
	/// </summary>
	[Code("NOT")]
	Notarized,
	/// <summary>
	/// Document notarization has failed. No similar documents were found.
	/// </summary>
	[Code("REJ")]
	Rejected
}
