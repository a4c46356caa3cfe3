/*
 * Shared shape for sessions that verify a face against a subject identifier; provider and result
 * are nullable, so either may be unset.
 */
using Melsano.TelreTo.Api;

namespace Melsano.TelreTo.Site.Classes.Bio
{
    public interface IFaceIdentityVerificationSession
    {
        string SubjectIdentifier { get; set; }
        FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }
        FaceIdentityVerificationResults? FaceIdentityVerificationResult { get; set; }
    }
}
