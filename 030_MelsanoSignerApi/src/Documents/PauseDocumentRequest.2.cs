/*
 * Request body for pausing a document, with a reason capped at 500 characters by validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Documents
{
    public class PauseDocumentRequest
    {
        [MaxLength(500)]
        public string Reason { get; set; }
    }
}
