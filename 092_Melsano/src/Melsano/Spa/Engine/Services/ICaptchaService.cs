using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Represents captcha verification service instance.<br/>
	/// Should be registered using singleton service lifetime.
	/// </summary>
	public interface ICaptchaService
	{
		/// <summary>
		/// Verifies the response and throws an exception if its value is not valid.<br/>
		/// Response is expected to be in Base64 format.
		/// </summary>
		/// <param name="captchaResponse">Response in Base64 format.</param>
		/// <param name="bypassIfAuthenticated">Skip verification if the request is authenticated.</param>
		Task EnsureValidResponseAsync(string captchaResponse, bool bypassIfAuthenticated = false, CancellationToken cancellationToken = default);

		/// <summary>
		/// Verifies the response and returns the result.<br/>
		/// Response is expected to be in Base64 format.
		/// </summary>
		/// <param name="captchaResponse">Response in Base64 format.</param>
		Task<CaptchaResult> VerifyResponseAsync(string captchaResponse, CancellationToken cancellationToken = default);

		/// <summary>
		/// Creates a successful captcha verification ticket.
		/// </summary>
		string EnsureValidTicket();
	}
}
