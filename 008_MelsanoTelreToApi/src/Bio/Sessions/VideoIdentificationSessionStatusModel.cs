/*
 * Extends the session status with the parts of a video identification: an optional failure, the
 * liveness, ID capture and recording statuses, and the captured ID's fields.
 */
using Melsano.TelreTo.Api.Bio.IdentificationDocuments;
using Melsano.TelreTo.Api.Bio.VideoIdentifications;

namespace Melsano.TelreTo.Api.Bio.Sessions
{
    public class VideoIdentificationSessionStatusModel : BioSessionStatusModel
    {
        /// <summary>
        /// Nullable, so it can be empty when the session has no failure.
        /// </summary>
        public VideoIdentificationFailures? Failure { get; set; }
        public FaceLivenessSessionStatusInfo FaceLivenessStatus { get; set; }
        public IdentificationDocumentCaptureSessionInfo IdCaptureStatus { get; set; }
        public VideoIdentificationRecordingInfo RecordingStatus { get; set; }
        public IdentificationDocumentFields IdCaptureFields { get; set; }
    }
}
