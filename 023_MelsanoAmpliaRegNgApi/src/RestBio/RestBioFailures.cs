namespace Melsano.AmpliaRegNg.Api.RestBio
{
    /// <summary>
    /// Values run 1 to 8, so DigitalCnhValidationFailed is 8.
    /// </summary>
    public enum PreValidationDocumentFailures
    {
        AttemptsExceeded = 1,
        BadFaceImage,
        BadDocumentImage,
        FaceNotMatched,
        FaceMatchTooLow,
        DocumentEvaluationFailed,
        DigitalCnhNotValidated,
        DigitalCnhValidationFailed
    }

    public enum PreValidationStartFailures
    {
        LivenessAttemptsExceeded = 1
    }

    public enum RestBioCompleteFailures
    {
        Failed = 1,
        Incomplete,
        Aborted,
        BiometricsEvaluationFailed
    }

    /// <summary>
    /// Aborted is 1 here but 3 in RestBioCompleteFailures.
    /// </summary>
    public enum RestBioCompleteVideoIdentificationFailures
    {
        Aborted = 1,
        Unknown,
        LivenessFailed,
        DocumentCaptureFailed,
        VideoCaptureFailed,
        FaceMatchFailed
    }
}
