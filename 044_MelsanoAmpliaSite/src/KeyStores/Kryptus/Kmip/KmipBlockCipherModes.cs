/*
 * Holds the KMIP block cipher mode codes, numbered from 0x01 through 0x11 without gaps.
 */
namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Block cipher mode algorithms
/// </summary>
public enum KmipBlockCipherModes
{
    /// <summary>
    /// The key store interface describes its AES encrypt and decrypt calls as using CBC mode.
    /// </summary>
    CBC = 0x01,
    ECB = 0x02,
    PCBC = 0x03,
    CFB = 0x04,
    OFB = 0x05,
    CTR = 0x06,
    CMAC = 0x07,
    CCM = 0x08,
    GCM = 0x09,
    CBC_MAC = 0x0A,
    XTS = 0x0B,
    AESKeyWrapPadding = 0x0C,
    NISTKeyWrap = 0x0D,
    X9_102AESKW = 0x0E,
    X9_102TDKW = 0x0F,
    X9_102AKW1 = 0x10,
    X9_102AKW2 = 0x11
}
