using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Single member numbered 1, so zero means no provider.
	/// </summary>
	public enum IdentificationDocumentProviders
	{
		[Code("FT_IDSC")]
		FaceTecIdScan = 1,
	}
}
