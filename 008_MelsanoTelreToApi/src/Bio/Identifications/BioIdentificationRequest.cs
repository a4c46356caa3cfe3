using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Bio.Identifications
{
    /// <summary>
    /// Model for the bio identification operation.
    /// </summary>
    public class BioIdentificationRequest
    {
        /// <summary>
        /// Required: a request without a face image fails validation.
        /// </summary>
        [Required]
        public BlobModel FaceImage { get; set; }
    }
}
