/*
 * Outcome of authenticating the ID chip over NFC, including failure kinds and unsupported or
 * inapplicable cases.
 */
namespace Melsano.TelreTo.Site.Classes
{
    public enum FaceTecV10NfcAuthenticationStatus
    {
        AUTHENTICATED = 1,
        FAILED = 2,
        FAILED_DUE_TO_SIGNATURE_VERIFICATION = 3,
        NOT_APPLICABLE = 4,
        NOT_SUPPORTED_BY_DOCUMENT = 5,
        NOT_SUPPORTED_BY_SDK = 6,
    }
}
