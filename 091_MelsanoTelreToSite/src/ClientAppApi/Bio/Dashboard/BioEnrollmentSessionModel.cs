/*
 * Dashboard view of an enrollment session, extending the common session model with liveness and
 * document provider choices, the failure reason, and the enrolled subject with its face image id
 * and blob version. Its FaceLivenessProvider, MatchFaceToDocument and
 * IdentificationDocumentProvider properties satisfy both interfaces it implements.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class BioEnrollmentSessionModel : BioSessionModel, IFaceLivenessSessionModel, IBioIdentificationDocumentCaptureSessionModel
    {
        public FaceLivenessProviders? FaceLivenessProvider { get; set; }
        public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
        public BioEnrollmentFailures? Failure { get; set; }
        public Guid? EnrolledSubjectId { get; set; }
        public bool OverrideIfAlreadyEnrolled { get; set; }
        public bool? MatchFaceToDocument { get; set; }
        public Guid? EnrolledSubjectFaceImageId { get; set; }
        public int? EnrolledSubjectFaceImageBlobVersion { get; set; }
        public FaceIdentityVerificationProviders? FaceIdentityVerificationProvider { get; set; }
        public FaceIdentityVerificationResults? FaceIdentityVerificationResult { get; set; }
    }
}
