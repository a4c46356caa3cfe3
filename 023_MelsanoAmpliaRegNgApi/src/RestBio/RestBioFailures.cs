/*
 * Failure reasons for the REST biometric flows: document pre-validation, starting it, and
 * completing a session or a video identification. Every enum starts at 1, the originals count up
 * implicitly, and the site's members continue with explicit numbers after them.
 */
namespace Melsano.AmpliaRegNg.Api.RestBio
{
    /// <summary>
    /// The eight originals run from 1 to 8, ending at DigitalCnhValidationFailed.
    /// ValidationAttemptsExceeded at 16 is a value separate from AttemptsExceeded at 1.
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
        DigitalCnhValidationFailed,
        // Members the site (006) uses.
        DataValidDocumentRejected = 9,
        DataValidServiceError = 10,
        DocumentNotValidated = 11,
        FaceImageQualityInsufficient = 12,
        FaceNotFoundInDocument = 13,
        FacesDoNotMatch = 14,
        InternalError = 15,
        ValidationAttemptsExceeded = 16,
    }

    /// <summary>
    /// ValidationAttemptsExceeded here is 2, unrelated to the 16 of the same name in
    /// PreValidationDocumentFailures, because each enum numbers its members independently.
    /// </summary>
    public enum PreValidationStartFailures
    {
        LivenessAttemptsExceeded = 1,
        // Members the site (006) uses.
        ValidationAttemptsExceeded = 2,
    }

    public enum RestBioCompleteFailures
    {
        Failed = 1,
        Incomplete,
        Aborted,
        BiometricsEvaluationFailed,
        // Members the site (006) uses.
        InternalError = 5,
        LivenessFailed = 6,
        RefusedOutdatedVersion = 7,
        UnableToFinishLivenessSession = 8,
    }

    public enum RestBioCompleteVideoIdentificationFailures
    {
        Aborted = 1,
        Unknown,
        LivenessFailed,
        DocumentCaptureFailed,
        VideoCaptureFailed,
        FaceMatchFailed,
        // Members the site (006) uses.
        DocumentInvalidFormat = 7,
        DocumentNotAccepted = 8,
        IdentityNotVerified = 9,
        InsufficientImageQuality = 10,
        Timeout = 11,
        UnableToFinishSession = 12,
    }
}
