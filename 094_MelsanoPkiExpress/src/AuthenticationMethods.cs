namespace Melsano.PkiExpress
{
	/// <summary>
	/// Enum AuthenticationMethods.
	/// </summary>
	internal enum AuthenticationMethods
	{
		/// <summary>
		/// No authentication is required.
		/// </summary>
		None = 0,
		/// <summary>
		/// Mutual SSL authentication.
		/// </summary>
		MutualSSL = 1,
		/// <summary>
		/// Basic authentication.
		/// </summary>
		Basic = 2,
		/// <summary>
		/// OAuth bearer token authentication.
		/// </summary>
		OAuthBearerToken = 3,
	}
}
