using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// This enum starts at zero, so an unset value reads as Liveness3d.
	/// </summary>
	public enum FaceTecSessionTypes
	{
		[Code("LVNS3D")]
		Liveness3d = 0,

		[Code("IDSCNL")]
		IdScanOnly = 1,

		[Code("LV3D2D")]
		Liveness3dMatch2d = 2,

		[Code("MT3D3D")]
		Liveness3dMatch3d = 3,

		[Code("MT3DID")]
		IdScanMatch3d2d = 4,
	}
}
