/*
 * Numeric detail codes from Zenvia send replies, read alongside the status code. Most describe
 * account, credential or request-format problems.
 */
namespace Melsano.Commons.Sms.Providers
{
    enum ZenviaDetailCodes
    {
        AccountMissingCredit = 101,
        AccountBillingError = 102,
        IncorrectOrIncompleteFromNumber = 103,
        /// <summary>
        /// Under status Error, this code or BadNumber makes the provider throw
        /// SmsBadNumberException.
        /// </summary>
        IncorrectOrIncompleteToNumber = 104,
        CompanyAccountDeleted = 105,
        ServiceSubscriptionExpired = 106,
        AccountDisabled = 107,
        AccountNotFoundOrInvalid = 108,
        AccountCredentialsNotFound = 109,
        AccountCredentialsInvalid = 110,
        IncorrectOrIncompleteXml = 111,
        XmlMoreThanOneElement = 112,
        NoXmlRequestDefined = 113,
        IncorrectOrIncompleteJson = 114,
        GenericError = 115,
        NationalElementIsNotAllowed = 116,
        BadNumber = 117,
        IncorrectOrIncompleteContentType = 118,
        IncorrectAcceptHeader = 119,
        MismatchingTwoFactorAuthenticationType = 120,
        MismatchingTwoFactorAuthenticationSecret = 121
    }
}
