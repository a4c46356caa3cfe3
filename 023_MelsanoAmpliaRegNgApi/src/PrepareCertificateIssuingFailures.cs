/*
 * Reasons a certificate issuing preparation can fail; UnableToAuthenticateSubject is an alias
 * sharing value 5 with InvalidAuthenticationInfo.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum PrepareCertificateIssuingFailures
    {
        AuthenticationFailed = 1,
        AlreadyIssued = 2,
        WrongStatus = 3,
        PresentialValidationRequired = 4,
        // Members the site (006) uses.
        InvalidAuthenticationInfo = 5,
        OrderIsNoLongerWaitingIssue = 6,
        OrderNotFoundOrIncorrectlyAuthenticated = 7,
        // Names Amplia's (044) issuing client uses.
        UnableToAuthenticateSubject = InvalidAuthenticationInfo,
        /// <summary>
        /// Locked takes 8 because the alias above adds no number.
        /// </summary>
        Locked = 8,
    }
}
