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

		// Names another version of the site gives (aliases keep the code of the value they name; new
		// values continue the numbering).
		[Code("IDSCNL")]
		IdScan = IdScanOnly,
		[Code("LV3D2D")]
		Match3d2d = Liveness3dMatch2d,
		[Code("MT3D3D")]
		Match3d3d = Liveness3dMatch3d,
		[Code("MT3D3D")]
		Photo3d3d = Liveness3dMatch3d,
		[Code("MT3DID")]
		Match3d2dIdScan = IdScanMatch3d2d,
		[Code("MT3DID")]
		IDScanThen3D2DMatch = IdScanMatch3d2d,
		[Code("MT3DID")]
		PkiIdScan = IdScanMatch3d2d,
		[Code("PKLV3D")]
		PkiLiveness3d = 5,
		[Code("ENRL3D")]
		Enrollment3d = 6,
	}
}
