using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Allows to query a given nonce to check whether someone has verified a captcha challenge with that nonce.
	/// </summary>
	public interface IChallengeVerificationRegistry
	{
		/// <summary>
		/// Returns whether a challenge with the given nonce has ever been verified.<br/>
		/// Doesn't remove the nonce from the registry.
		/// </summary>
		Task<bool> PeekHasBeenVerifiedAsync(byte[] nonce);

		/// <summary>
		/// Returns whether a challenge with the given nonce has ever been verified.
		/// </summary>
		Task<bool> GetHasBeenVerifiedAsync(byte[] nonce);
	}

}
