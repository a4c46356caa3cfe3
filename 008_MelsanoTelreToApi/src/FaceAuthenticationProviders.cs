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
		FaceTecMatch2d2d = 3,

		// Names another version of the site gives (aliases keep the code of the value they name; new
		// values continue the numbering).
		[Code("FT_3D3D")]
		FaceTec = FaceTecMatch3d3d,
		[Code("FF_AUTH")]
		FortFace = 4,
		[Code("FT_FF")]
		Both = 5,
		[Code("PKI")]
		Pki = 6,
		[Code("NX_2D")]
		Nexus2d = 7,
		[Code("NX_3D")]
		Nexus3d = 8,
		[Code("LMBD_V2")]
		LambdaV2 = 9,
	}
}
