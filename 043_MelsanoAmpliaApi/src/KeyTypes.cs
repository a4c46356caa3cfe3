using Melsano.DataAnnotations;

namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Each member has both a number and a Code text form. Either may be persisted.
    /// </summary>
    public enum KeyTypes
    {
        [Code("RSA")]
        RSA = 1,
        [Code("EC")]
        EC = 2,
        [Code("AES")]
        AES = 3,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("RSA")] ManagedCertificateToBeIssued = RSA,
        [Code("AES")] Aes = AES,
        [Code("AES")] AesCryptography = AES,
        [Code("RSA")] RsaCryptography = RSA,
    }
}
