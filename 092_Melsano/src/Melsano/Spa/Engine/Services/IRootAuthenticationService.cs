using System;

namespace Melsano.Spa.Engine.Services
{
	/// <summary>
	/// Used internally to manage properties and owners, provides means to authenticate your static, one and only root credentials.
	/// </summary>
	public interface IRootAuthenticationService
	{
		/// <summary>
		/// Issues a root authentication token.
		/// </summary>
		(string Token, DateTimeOffset ExpirationDate) IssueToken();

		/// <summary>
		/// Validates a root authentication token.
		/// </summary>
		bool ValidateToken(string token);

		/// <summary>
		/// Validates the given root password.<br/>
		/// If successful returns true.
		/// </summary>
		bool ValidatePassword(string password);
	}
}
