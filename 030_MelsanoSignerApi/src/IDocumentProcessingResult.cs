namespace Melsano.Signer.Api {
    /// <summary>
    /// Class representing the result of your document processing
    /// </summary>
    public interface IDocumentProcessingResult {
        /// <summary>
        /// True if the validation run with success
        /// </summary>
        bool Success { get; set; }
    }
}
