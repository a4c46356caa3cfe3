/*
 * Hash algorithms are numbered from 1, so an unset value of 0 matches none of them.
 */
namespace Melsano.Signer.Site.Configuration
{
    public enum AuthenticatorHashAlgorithmTypes
    {
        Sha1 = 1,
        Sha256 = 2,
        Sha512 = 3
    }
}
