namespace Melsano.Amplia.Site.KeyStores;

/// <summary>
/// EC Curve OIDs as specified in https://commons.secg.org/openssl/32-secg-ecc-parameter-identifiers/
/// </summary>
public static class ECCurveOids
{
    /// <summary>
    /// aka P-256, NIST P-256, N-256, prime256v1, aka secp256r1, SECG P-256r1
    /// </summary>
    public const string P256 = "1.2.840.10045.3.1.7";

    /// <summary>
    /// aka secp256k1, bitcoin curve, SECG P-256k1
    /// </summary>
    public const string P256K = "1.3.132.0.10";

    /// <summary>
    /// aka P-384, NIST P-384, N-384, secp384r1, SECG P-384r1
    /// </summary>
    public const string P384 = "1.3.132.0.34";

    /// <summary>
    /// aka P-521, NIST P-521, N-521, secp521r1, SECG P-521r1
    /// </summary>
    public const string P521 = "1.3.132.0.35";
}
