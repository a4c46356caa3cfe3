using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Numbering starts at 1, so a default zero value names no provider.
	/// </summary>
	public enum FaceIdentityVerificationProviders
	{
		[Code("DTVLD")]
		Datavalid = 1,

		[Code("FORTF")]
		FortFace = 2,

		// Names another version of the site gives (aliases keep the code of the value they name; new
		// values continue the numbering).
		[Code("DTVLD")]
		Serpro = Datavalid,
		[Code("VGF_V2")]
		VigiFaceV2 = 3,
	}
}
