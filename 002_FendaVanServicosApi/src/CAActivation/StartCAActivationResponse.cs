using FendaVan.Servicos.Api.CertCheck;

namespace FendaVan.Servicos.Api.CAActivation
{
    /// <summary>
    /// Response to a <see cref="StartCAActivationRequest"/>
    /// </summary>
    /// <seealso cref="CompleteCAActivationRequest"/>
    public class StartCAActivationResponse
    {
        /// <summary>
        /// Success or failure of the operation
        /// </summary>
        public bool Success { get; set; }


        /// <summary>
        /// Validation token
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Data hash the SDK needs to sign (In order to prove the client is owner of the private key)
        /// </summary>
        public byte[] ToSignHash { get; set; }

        /// <summary>
        /// Digest algorithm the client should use to create the signature for <see cref="ToSignHash"/>
        /// </summary>
        public string DigestAlgorithm { get; set; }


        /// <summary>
        /// Why was the request failed
        /// </summary>
        public CAActivationFailReasons? FailReason { get; set; }


        /// <summary>
        /// CPF that is expected to be signing with this certificate
        /// </summary>
        /// <remarks>
        /// This may not be proted AFAIK, but callers may receive this and report "Use this certificate or your account won't match those expectations"
        /// </remarks>
        public string ExpectedCpf { get; set; }


        /// <summary>
        /// Validation results
        /// </summary>
        public ValidationResultsModel ValidationResults { get; set; }
    }
}
