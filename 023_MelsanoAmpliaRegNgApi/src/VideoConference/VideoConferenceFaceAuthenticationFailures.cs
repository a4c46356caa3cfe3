/*
 * Face authentication failures in a videoconference. CaptureFailed is 1 and the originals count up
 * to ImageNotFound at 9, so the site's members run from 10 to 18. FaceLivenessFailed and
 * ValidationAttemptsExceeded are therefore values distinct from LivenessFailed and
 * AttemptsExceeded.
 */
namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public enum VideoConferenceFaceAuthenticationFailures
    {
        CaptureFailed = 1,
        LivenessFailed,
        NoMatch,
        BadImage,
        FaceIdentityVerificationFailed,
        BadCapturedImage,
        BadSubjectFaceImage,
        AttemptsExceeded,
        ImageNotFound,
        // Members the site (006) uses.
        FaceCaptureAborted = 10,
        FaceCaptureTimeout = 11,
        FaceLivenessFailed = 12,
        FacesAreFromDifferentSubjects = 13,
        InternalError = 14,
        InvalidOperationOrder = 15,
        MultipleFacesDetected = 16,
        SubjectNotFound = 17,
        ValidationAttemptsExceeded = 18,
    }
}
