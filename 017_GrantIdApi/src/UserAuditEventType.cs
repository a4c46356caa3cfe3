/*
 * Audit event kinds numbered from Login = 1 and counting up, so 0 is not a named event;
 * AuthenticatorFailed is 10.
 */
namespace Grant.Id.Api
{
    public enum UserAuditEventType
    {
        Login = 1,
        FailedLogin,
        LogOut,
        InvalidPassword,
        InvalidUser,
        Registration,
        FailedRegistration,
        FailedForgotPassword,
        AuthenticatorSucceeded,
        AuthenticatorFailed,
        /// <summary>
        /// Explicit 12 skips 11, so no member is 11; counting resumes from here, making
        /// GeneratePasswordReset 13 and AccountReported 32.
        /// </summary>
        DigitalCertificateLogin = 12,
        GeneratePasswordReset,
        ChangeEmail,
        ConfirmPhone,
        ConfirmPhoneFailed,
        SmsConfirmed,
        SmsFailed,
        ConfirmEmail,
        ConfirmEmailFailed,
        EmailAuthSuccess,
        EmailAuthFailed,
        ChangePhone,
        LoginPasswordMaxLengthExceeded,
        SecondPasswordSucceeded,
        SecondPasswordFailed,
        SecondPasswordSet,
        ExternalLogin,
        FailedExternalLogin,
        UserUpdate,
        SubscriptionPreHashAlgorithmUpdated,
        AccountReported,
    }
}
