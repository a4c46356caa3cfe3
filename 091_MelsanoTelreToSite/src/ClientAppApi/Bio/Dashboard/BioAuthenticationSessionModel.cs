/*
 * Extends the dashboard's BioSessionModel with the outcome of an authentication session: liveness
 * and authentication providers, the failure reason, the subject, and the external face identity
 * verification provider and result.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class BioAuthenticationSessionModel : BioSessionModel, IFaceLivenessSessionModel
    {
        public FaceLivenessProviders? FaceLivenessProvider { get; set; }
        public FaceAuthenticationProviders? FaceAuthenticationProvider { get; set; }
        public BioAuthenticationFailures? Failure { get; set; }
        public Guid? SubjectId { get; set; }
        public FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }
        public FaceIdentityVerificationResults? FaceIdentityVerificationResult { get; set; }
        /// <summary>
        /// Non-nullable, so it reads false when not set.
        /// </summary>
        public bool VerifyFaceIdentityExternallyOnNoMatch { get; set; }
    }
}
