/*
 * Maps RAS error numbers to names. The values are explicit codes in the 59000 range, so casting a
 * received code yields the named case.
 */
namespace Melsano.AmpliaRegNg.Site.Services.Ascertia;

public enum RasErrorCodes
{
    UserIdDoesNotExist = 59009,
    UserIdAlreadyRegistered = 59011,
    KeyAliasDoesNotExist = 59013,
    KeyAlreadyExists = 59032,
    UserIdOrPasswordIsInvalid = 59033,
    UserCertificateDoesNotExist = 59034,
    KeyLimitReached = 59035,
    UserStatusIsInactiveOrBlocked = 59036,
    OtpIsInvalidOrExpired = 59080,
    InvalidKeyAlias = 59107
}
