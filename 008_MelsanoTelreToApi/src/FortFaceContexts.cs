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
	}
}
