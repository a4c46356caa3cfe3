/*
 * Carries one batch item's outcome: its Id, a Success flag and an ErrorMessage.
 */
using System;

namespace Melsano.Signer.Api
{
    public class BatchItemResultModel : IDocumentProcessingResult
    {
        public Guid Id { get; set; }
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
