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
		FaceTecLiveness2d = 3,

		// Names another version of the site gives (aliases keep the code of the value they name; new
		// values continue the numbering).
		[Code("FT_LV3D")]
		FaceTec = FaceTecLiveness3d,
		[Code("FT_LV3D")]
		FaceTecSDK = FaceTecLiveness3d,
		[Code("FT_LV3D")]
		FaceTecLiveness3DV1 = FaceTecLiveness3d,
		[Code("FT_LV3D")]
		FaceTecV10 = FaceTecLiveness3d,
		[Code("FF_SLVN")]
		FortFace = FortFaceSdkLiveness,
		[Code("FT_LV2D")]
		Liveness2d = FaceTecLiveness2d,
		[Code("NONE")]
		None = 0,
		[Code("DPEY_LVN")]
		DeepEye = 4,
		[Code("NX_LV2D")]
		Nexus2d = 5,
		[Code("NX_LV3D")]
		Nexus3d = 6,
		[Code("TT_SLVN")]
		TelreToLivenessSdk = 7,
	}
}
