namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// These are logging event ids; keep numbers stable for log queries and keep obsolete 20
    /// reserved instead of reusing it.
    /// </summary>
    public enum EventIds
    {
        AppStarted = 1,
        BadSignatureSessionToken = 2,
        EventMonitoringStarted = 3,
        EventMonitoringError = 4,
        EventMonitoringStopped = 5,
        EventMonitoringCrashed = 6,
        FileValidationApiError = 7,
        DataMigrationError = 8,
        BadBlobToken = 9,
        DanglingSignedFileBlob = 10,
        RequestCancelled = 11,
        CertificateValidationExceptionCaught = 12,
        InvalidPdfExceptionCaught = 13,
        SignedPdfToMarkExceptionCaught = 14,
        RemoteTokenValidationExceptionCaught = 15,
        FirstChanceTempFileRemovalError = 16,
        DefinitiveTempFileRemovalError = 17,
        PasswordProtectedPdfExceptionCaught = 18,
        ResourceCleanupStarted = 19,
        [System.Obsolete] TempFileCleanupError = 20,
        ResourceCleanupStopped = 21,
        ResourceCleanupCrashed = 22,
        AttributeCertificateNotFound = 23,
        TspRequestUnfulfilled = 24,
        TspError = 25,
        BadTspRequest = 26,
        FirstChanceBlobRemovalError = 27,
        DefinitiveBlobRemovalError = 28,
        AttributeCertificateQueryError = 29,
        LandscapeDetectionError = 30,
        SignatureSelfOverrideDetected = 31,
        StateSignatureIdMismatchDetected = 32,
        FortFaceServerCertificateRejected = 33,
        FortFaceForbidden = 34,
        TransactionLimitReached = 35,
        PdfAConversionExceptionCaught = 36,
    }
}
