/*
 * Contract for processing results, requiring implementers to expose a settable Success flag.
 */
namespace Melsano.Signer.Api
{
    public interface IDocumentProcessingResult
    {
        bool Success { get; set; }
    }
}
