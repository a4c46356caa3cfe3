using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Numbering starts at 1, so a default zero value names no provider.
	/// </summary>
	public enum FaceCaptureProviders
	{
		/// <summary>
		/// Same codes and numbers as the first two members of FaceLivenessProviders.
		/// </summary>
		[Code("FT_LV3D")]
		FaceTecLiveness3d = 1,

		[Code("FF_SLVN")]
		FortFaceSdkLiveness = 2,

		// Names another version of the site gives (aliases keep the code of the value they name; new
		// values continue the numbering).
		[Code("FT_LV3D")]
		FaceTec = FaceTecLiveness3d,
		[Code("FF_SLVN")]
		FortFace = FortFaceSdkLiveness,
		[Code("DPEY_LVN")]
		DeepEye = 3,
	}
}
