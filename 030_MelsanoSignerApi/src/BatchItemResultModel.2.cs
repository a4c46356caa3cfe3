using System;

namespace Melsano.Signer.Api
{

    /// <summary>
    /// Represents the result of a single item processed in a batch operation.
    /// </summary>
    public class BatchItemResultModel : IDocumentProcessingResult
    {
        /// <summary>
        /// The unique identifier of the processed item.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Indicates whether the item was processed successfully.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Gets the error message, if any.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
