/*
 * Describes a PDF/A conversion job: the target profile, optional input-validation settings, output
 * and signature switches, and the blobs to read from and write to.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.DataAnnotations;

namespace Melsano.PdfService.Api.Conversion
{
    public class ConvertToPdfARequest
    {
        /// <summary>
        /// PdfAProfiles has no member with value 0, so the default value of this non-nullable
        /// property does not name any profile.
        /// </summary>
        [RequiredNonDefault]
        public PdfAProfiles Profile { get; set; }

        public ConvertToPdfAInputValidationOptions InputValidation { get; set; }

        public bool SkipOutputValidation { get; set; }

        public bool RemoveExistingSignatures { get; set; }

        /// <summary>
        /// With Required, data-annotation validation fails when this reference is null.
        /// </summary>
        [Required]
        public BlobReference InputBlob { get; set; }

        [Required]
        public BlobReference OutputBlob { get; set; }
    }
}
