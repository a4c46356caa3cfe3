using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Api
{
	/// <summary>
	/// Zero is Sdk, so an unset context reads as Sdk.
	/// </summary>
	public enum FortFaceContexts
	{
		[Code("SDK")]
		Sdk = 0,

		[Code("BOF")]
		BackOffice = 1,

		// Name another version of the site gives the back-office (server face matching) context.
		[Code("BOF")]
		FaceMatching = BackOffice,
	}
}
