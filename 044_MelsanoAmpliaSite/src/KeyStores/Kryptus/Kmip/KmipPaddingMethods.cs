namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Possible types of supported paddings
/// </summary>
public enum KmipPaddingMethods
{
    /// <summary>
    /// These are KMIP padding method values. PSS and OAEP apply to RSA, and PKCS5 applies to block
    /// ciphers.
    /// </summary>
    NONE = 0x01,
    OAEP = 0x02,
    PKCS5 = 0x03,
    SSL3 = 0x04,
    Zeros = 0x05,
    ANSIX9_23 = 0x06,
    ISO10126 = 0x07,
    PKCS1V1_5 = 0x08,
    X9_31 = 0x09,
    PSS = 0x0A
}
