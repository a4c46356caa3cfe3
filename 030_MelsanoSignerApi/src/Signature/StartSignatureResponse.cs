namespace Melsano.Signer.Api.Signature
{
    /// <summary>
    /// First half of a two-step signature. The client signs ToSignHash with DigestAlgorithm, then
    /// returns the result together with Token to finish on the Hub.
    /// </summary>
    public class StartSignatureResponse : IDocumentProcessingResult
    {
        /// <summary>
        /// Marker for the signing operation.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// This string should be sent to the Hub when finishing the process.
        /// It shows that the Hub was the one to start the process and it
        /// contains metadata about the signing process.
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Bytes that should be signed.
        /// </summary>
        public byte[] ToSignHash { get; set; }

        /// <summary>
        /// Used hash in the hash calculation.
        /// It should also be used to finish the process.
        /// </summary>
        public string DigestAlgorithm { get; set; }

        /// <inheritdoc cref="Melsano.Signer.Api.ValidationResultsModel"/>
        public ValidationResultsModel ValidationResults { get; set; }
    }
}
