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
	}
}
