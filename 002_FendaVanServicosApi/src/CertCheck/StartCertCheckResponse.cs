namespace FendaVan.Servicos.Api.CertCheck
{
    /// <summary>
    /// Reponse to a request that starts a certificate check
    /// </summary>
    /// <seealso cref="CompleteCertCheckRequest"/>
    public class StartCertCheckResponse
    {
        /// <summary>
        /// Validation process identifier (Server assigned token)
        /// </summary>
        /// <remarks>
        /// Not really used for anything in the backend, except as simple logging reference.
        /// </remarks>
        public string Token { get; set; }

        /// <summary>
        /// Data hash the SDK needs to sign (In order to prove the client is owner of the private key)
        /// </summary>
        public byte[] ToSignHash { get; set; }

        /// <summary>
        /// Digest algorithm the client should use to create the signature for <see cref="ToSignHash"/>
        /// </summary>
        public string DigestAlgorithm { get; set; }
    }
}
