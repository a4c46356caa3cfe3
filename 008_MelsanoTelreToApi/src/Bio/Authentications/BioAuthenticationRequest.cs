/*
 * Asks to authenticate a referenced subject from a face image; both are required, and the 2D
 * liveness check defaults to false.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Bio.Authentications
{
    public class BioAuthenticationRequest
    {
        [Required]
        public BioSubjectReference Subject { get; set; }
        [Required]
        public BlobModel FaceImage { get; set; }
        public bool CheckLiveness2d { get; set; }
    }
}
