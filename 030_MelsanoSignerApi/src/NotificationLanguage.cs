using Melsano.DataAnnotations;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
namespace Melsano.Signer.Api;

/// <summary>
/// Numbering starts at 1, so zero matches no language.
/// </summary>
public enum NotificationLanguage
{
	/// <summary>
	/// Portuguese
	/// </summary>
	[Code("PT")]
	Pt = 1,
    /// <summary>
    /// Spanish
    /// </summary>
    [Code("ES")]
	Es,
	/// <summary>
	/// English
	/// </summary>
	[Code("EN")]
	En,
	// Members the site uses that this version lacked (appended).
	[Melsano.DataAnnotations.Code("ENG")]
	English,
	[Melsano.DataAnnotations.Code("POR")]
	Portuguese,
	[Melsano.DataAnnotations.Code("SPA")]
	Spanish
}
