/*
 * MaxLength(500) fails validation above 500 characters but lets null through.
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
