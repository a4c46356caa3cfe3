/*
 * Adds one boolean, DangerousOverrideIfAlreadyEnrolled, to the face identity verification request.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Api.Bio;

namespace Melsano.TelreTo.Site.Classes.Bio
{
    public class BioEnrollmentSessionRequestDto : FaceIdentityVerificationRequestDto
    {
        public bool DangerousOverrideIfAlreadyEnrolled { get; set; }
    }
}
