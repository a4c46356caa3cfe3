namespace Melsano.RestClient
{
    /// <summary>
    /// Determines how to pass the auth-token to the server.
    /// </summary>
    public enum AuthTokenTypes
    {
        /// <summary>
        /// Pass the auth-token as the "bearer" in the standard HTTP Authorization header.
        /// </summary>
        BearerToken = 1,
        /// <summary>
        /// Pass the auth-token in the "X-Api-Key" request header.
        /// </summary>
        ApiKey = 2,
        /// <summary>
        /// Custom way of passing the auth-token.
        /// </summary>
        Custom = 3,
    }
}
