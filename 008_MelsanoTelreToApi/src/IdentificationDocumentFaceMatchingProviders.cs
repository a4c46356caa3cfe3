using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// The code prefix names the provider, FT or FF.
	/// </summary>
	public enum IdentificationDocumentFaceMatchingProviders
	{
		[Code("FT_M2D2D")]
		FaceTecMatch2d2d = 1,

		[Code("FT_M3D2D")]
		FaceTecMatch3d2d = 2,

		[Code("FF_BOFD")]
		FortFaceBackofficeDocument = 3,
	}
}
