using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// The first two members match FaceCaptureProviders in number and code. The 2d variant is only
	/// here.
	/// </summary>
	public enum FaceLivenessProviders
	{
		[Code("FT_LV3D")]
		FaceTecLiveness3d = 1,

		[Code("FF_SLVN")]
		FortFaceSdkLiveness = 2,

		[Code("FT_LV2D")]
		FaceTecLiveness2d = 3
	}
}
