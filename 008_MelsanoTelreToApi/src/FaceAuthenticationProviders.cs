using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Numbering starts at 1, so a default zero is not a valid provider.
	/// </summary>
	public enum FaceAuthenticationProviders
	{
		/// <summary>
		/// These codes match the FaceTec entries of the same name in TransactionTypesV2.
		/// </summary>
		[Code("FT_3D3D")]
		FaceTecMatch3d3d = 1,

		[Code("FT_3D2D")]
		FaceTecMatch3d2d = 2,

		[Code("FT_2D2D")]
		FaceTecMatch2d2d = 3
	}
}
