/*
 * Lists the KMIP key format type codes as unsigned values. The standard formats start at 0x01,
 * while the Knet and PSKC members, from 0x80000001 upward, use the high-bit extension range.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Possible types of key formats
/// </summary>
public enum KmipKeyFormatTypes : uint
{
    Raw = 0x00000001,

    Opaque = 0x00000002,

    PKCS_1 = 0x00000003,

    PKCS_8 = 0x00000004,

    X_509 = 0x00000005,

    ECPrivateKey = 0x00000006,

    TransparentSymmetricKey = 0x00000007,

    TransparentDSAPrivateKey = 0x00000008,

    TransparentDSAPublicKey = 0x00000009,

    TransparentRSAPrivateKey = 0x0000000a,

    TransparentRSAPublicKey = 0x0000000b,

    TransparentDHPrivateKey = 0x0000000c,

    TransparentDHPublicKey = 0x0000000d,

    /// <summary>
    /// Codes jump here from 0x0d to 0x14, so codes 0x0e to 0x13 match no member.
    /// </summary>
    TransparentECPrivateKey = 0x00000014,

    TransparentECPublicKey = 0x00000015,

    PKCS_12 = 0x00000016,

    KnetPrivateKey = 0x80000001,

    KnetPublicKey = 0x80000002,

    KnetSymmetricKey = 0x80000003,

    KnetSecretData = 0x80000004,

    PSKC = 0x80000005
}
