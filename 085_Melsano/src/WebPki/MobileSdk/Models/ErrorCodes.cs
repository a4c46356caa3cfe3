/*
 * Numbers the error conditions the mobile SDK can report, from 1 to 11; no member is 0, so a
 * default value matches none.
 */
namespace Melsano.WebPki.MobileSdk.Models
{
    public enum ErrorCodes
    {
        EntityNotFound = 1,
        EntityAlreadyExists = 2,
        EntityUnusable = 3,
        EntityIsReadOnly = 4,
        SecurityContextRequired = 5,
        PKCertificateMalformed = 6,
        ValidationError = 7,
        ClientSignatureNotSet = 8,
        ClientSignatureAlreadySet = 9,
        ToSignHashNotAvailable = 10,
        CertificateMismatch = 11,
    }
}
