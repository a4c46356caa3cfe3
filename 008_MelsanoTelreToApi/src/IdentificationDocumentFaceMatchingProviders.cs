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

		// Names another version of the site gives (aliases keep the code of the value they name; new
		// values continue the numbering).
		[Code("FT_M2D2D")]
		FaceMatch2d2d = FaceTecMatch2d2d,
		[Code("FT_M3D2D")]
		FaceMatch3d2d = FaceTecMatch3d2d,
		[Code("FF_BOFD")]
		Fortface = FortFaceBackofficeDocument,
		[Code("NX_M2D")]
		Nexus2d = 4,
		[Code("VGF_V1")]
		VigiFaceV1 = 5,
		[Code("VGF_V2")]
		VigiFaceV2 = 6,
	}
}
