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
	}
}
