namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Elliptic Curve Cryptography Key Compression Types
/// </summary>
public enum KmipKeyCompressionTypes
{
    /// <summary>
    /// Values follow the KMIP key compression type enumeration.
    /// </summary>
    ECPublicKeyTypeUncompressed = 0x01,
    ECPublicKeyTypeX9_62CompressedPrime = 0x02,
    ECPublicKeyTypeX9_62CompressedChar2 = 0x03,
    ECPublicKeyTypeX9_62Hybrid = 0x04,
}
