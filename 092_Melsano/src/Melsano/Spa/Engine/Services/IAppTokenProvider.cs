using System;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Exposes methods to issue and validate application tokens used for authenticating requests from external applications.
	/// </summary>
	public interface IAppTokenProvider
	{
		/// <summary>
		/// Issues an application access token for given application id.
		/// </summary>
		(string Token, DateTimeOffset ExpirationDate) Issue(Guid applicationId);

		/// <summary>
		/// Validates an application access token. Returns the application id if the token is valid, otherwise null.
		/// </summary>
		Guid? Validate(string token);
	}
}
