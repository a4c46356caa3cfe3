namespace Grant.Id.Client
{
    /// <summary>
    /// Reasons for a sign in fail.
    /// </summary>
    public enum SignInFailReasons
    {
        /// <summary>
        /// Values start at 1, so a default of 0 matches no reason; keep numbers fixed once in use.
        /// </summary>
        InvalidUsernameOrPassword = 1,
        AccountLocked = 2,
        ExternalFingerprintValidationFailed = 3,
        CertificateIsNotValid = 4,
        CpfNotFoundInCertificate = 5,
        InvalidCertificateSetup = 6,
        UserNotFound = 7,
        CertificateParseError = 8,
        SignatureParseError = 9,
        ChallengeParseError = 10,
        // Further reasons as the server names them in error_description (read by 031); INVALID_EMAIL_OR_PASSWORD and
        // ACCOUNT_LOCKED_OUT are 031's names of the first two.
        UserCanceled = 11,
        OnlySignatureMaxSignInFails = 12,
        INVALID_EMAIL_OR_PASSWORD = InvalidUsernameOrPassword,
        ACCOUNT_LOCKED_OUT = AccountLocked,
        EMAIL_NOT_CONFIRMED = 15
    }
}
