/*
 * Asks for a stored file to be checked against PDF/A. The profile may be left out.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.PdfService.Api.Validation
{
    public class ValidatePdfARequest
    {
        public PdfAProfiles? Profile { get; set; }

        [Required]
        public BlobReference InputBlob { get; set; }
    }
}
