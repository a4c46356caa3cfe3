/*
 * Lists the KMIP digital signature algorithm codes as unsigned 32-bit values. Codes 0x01 to 0x10
 * form the standard set, while the Ed members from 0x80000001 upward lie in the extension range,
 * with the high bit set.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Digital signature algorithms
/// </summary>
public enum KmipDigitalSignatureAlgorithms : uint
{
    MD2WithRSAEncryption = 0x00000001,

    MD5WithRSAEncryption = 0x00000002,

    SHA_1WithRSAEncryption = 0x00000003,

    SHA_224WithRSAEncryption = 0x00000004,

    SHA_256WithRSAEncryption = 0x00000005,

    SHA_384WithRSAEncryption = 0x00000006,

    SHA_512WithRSAEncryption = 0x00000007,

    RSASSA_PSS = 0x00000008,

    DSAWithSHA_1 = 0x00000009,

    DSAWithSHA224 = 0x0000000a,

    DSAWithSHA256 = 0x0000000b,

    ECDSAWithSHA_1 = 0x0000000c,

    ECDSAWithSHA224 = 0x0000000d,

    ECDSAWithSHA256 = 0x0000000e,

    ECDSAWithSHA384 = 0x0000000f,

    ECDSAWithSHA512 = 0x00000010,

    /// <summary>
    /// These members need the uint base type, because 0x80000001 is larger than the largest int and
    /// could not be declared on an int-based enum.
    /// </summary>
    Ed25519 = 0x80000001,

    Ed25519_PH = 0x80000002,

    Ed448 = 0x80000003,

    Ed448_PH = 0x80000004,

    Ed521 = 0x80000005,

    Ed521_PH = 0x80000006
}
