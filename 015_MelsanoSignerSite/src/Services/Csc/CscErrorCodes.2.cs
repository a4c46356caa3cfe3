/*
 * Names numeric CSC error codes in the 59000 range, covering missing or duplicate users and keys,
 * invalid credentials, OTPs or aliases, inactive or blocked users and the key limit.
 */
namespace Melsano.Signer.Site.Services.Csc
{
    public enum CscErrorCodes
    {
        UserIdDoesNotExist = 59009,
        UserIdAlreadyRegistered = 59011,
        KeyAlreadyExists = 59032,
        UserIdOrPasswordIsInvalid = 59033,
        UserCertificateDoesNotExist = 59034,
        KeyLimitReached = 59035,
        UserStatusIsInactiveOrBlocked = 59036,
        OtpIsInvalidOrExpired = 59080,
        InvalidKeyAlias = 59107,
    }
}
