using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// The single-letter codes P, C and X are unique within this enum only.
	/// </summary>
	public enum SignatureTypes
	{
		[Code("P")]
		Pdf = 1,

		[Code("C")]
		Cms = 2,

		[Code("X")]
		Xml = 3,
		// Names the site uses for the same types.
		[Code("P")]
		Pades = Pdf,

		[Code("C")]
		Cades = Cms,

		[Code("X")]
		Xades = Xml,

		[Code("X")]
		XmlDSig = Xml,

		// Kinds the site's transaction registration tells apart.
		[Code("R")]
		RawSignature = 4,

		[Code("PX")]
		PadesOrXades = 5,
	}
}
