/*
 * Salted variants are the unsalted value plus 10, e.g. SHA256WithSalt is 12.
 */
namespace Grant.Id.Api
{
    public enum PasswordHashAlgorithmIdentifiers
    {
        SHA1 = 1,
        SHA256 = 2,
        SHA512 = 3,
        SHA1WithSalt = 1 + 10,
        SHA256WithSalt = 2 + 10,
        SHA512WithSalt = 3 + 10
    }
}
