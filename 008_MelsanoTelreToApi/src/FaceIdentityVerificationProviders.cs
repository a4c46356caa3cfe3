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
		// The transaction service names the FortFace verification (the site's second provider) VigiFaceV2; as a value of
		// its own no verification set it and the available-providers switch failed on it.
		[Code("FORTF")]
		VigiFaceV2 = FortFace,
	}
}
