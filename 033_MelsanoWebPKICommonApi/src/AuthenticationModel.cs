namespace Melsano.WebPki.CommonApi
{
    /// <summary>
    /// Request for an authenticated operation in the WebPKI Component API.
    /// </summary>
    public class AuthenticationModel
    {
        /// <summary>
        /// The authentication method.
        /// </summary>
        public AuthenticationMethods Method { get; set; }

        /// <summary>
        /// Contains the token that authorizes the use of the WebPKI Component API on
        /// behalf of a client.
        /// </summary>
        public string BearerToken { get; set; }

        /// <summary>
        /// Contains the thumbprint of a certificate that shall be used
        /// to authenticate the Web PKI component in the server.
        /// </summary>
        public byte[] CertificateThumbprint { get; set; }

        /// <summary>
        /// Contains the user name to be authenticated.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Contains the password of the user to be authenticated.
        /// </summary>
        public string Password { get; set; }
    }
}
