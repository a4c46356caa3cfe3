/*
 * Enrolls a subject, identified by at most 200 characters, from a required face image. Both plain
 * flags default to false; VerifyFaceIdentityExternally is nullable, so unset stays distinguishable
 * from false.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Bio.Enrollments
{
    public class BioEnrollmentRequest
    {
        [Required]
        [MaxLength(200)]
        public string SubjectIdentifier { get; set; }
        [Required]
        public BlobModel FaceImage { get; set; }
        public bool CheckLiveness2d { get; set; }
        public bool DangerousOverrideIfAlreadyEnrolled { get; set; }
        public bool? VerifyFaceIdentityExternally { get; set; }
    }
}
