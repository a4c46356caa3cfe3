namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    /// <summary>
    /// Values run 1 to 9, with AttemptsExceeded as 8 and ImageNotFound as 9.
    /// </summary>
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
        ImageNotFound
    }
}
