/*
 * Dashboard view of a video identification session: liveness and document capture settings, an
 * optional failure, and details of the recorded video, namely whether one exists, its duration,
 * content type, version, digest and length. It implements both the liveness and document capture
 * interfaces.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System;

namespace Melsano.TelreTo.Site.ClientAppApi.Bio.Dashboard
{
    public class BioVideoIdentificationSessionModel : BioSessionModel, IFaceLivenessSessionModel, IBioIdentificationDocumentCaptureSessionModel
    {
        public FaceLivenessProviders? FaceLivenessProvider { get; set; }
        public bool? MatchFaceToDocument { get; set; }
        public IdentificationDocumentProviders? IdentificationDocumentProvider { get; set; }
        public VideoIdentificationFailures? Failure { get; set; }
        public bool RecordedVideo { get; set; }
        public TimeSpan? RecordedVideoDuration { get; set; }
        public string RecordedVideoContentType { get; set; }
        public int RecordedVideoVersion { get; set; }
        public string RecordedVideoDigest { get; set; }
        public int? RecordedVideoLength { get; set; }
    }
}
