namespace Melsano.Signer.Site.Configuration;

// Warning: if this changes, the salt no longer produces the same matching codeverifier
public enum AuthenticatorHashAlgorithmTypes
{
    /// <summary>
    /// No member is 0, so a default value of 0 names no algorithm.
    /// </summary>
    Sha1 = 1,
    Sha256 = 2,
    Sha512 = 3
}
