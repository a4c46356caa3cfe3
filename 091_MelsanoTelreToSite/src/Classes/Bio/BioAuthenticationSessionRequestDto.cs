/*
 * Carries the subject reference for a biometric authentication session request.
 */
using Melsano.TelreTo.Api.Bio;

namespace Melsano.TelreTo.Site.Classes.Bio
{
    public class BioAuthenticationSessionRequestDto
    {
        public BioSubjectReference Subject { get; set; }
    }
}
