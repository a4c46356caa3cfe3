using Melsano.DataAnnotations;
namespace Melsano.Amplia.Api
{
    /// <summary>
    /// Numbering starts at 1, so a default zero matches no media.
    /// </summary>
    public enum KeyMedia
    {
        PC = 1,
        CryptoDevice = 2,
        Mobile = 3,
        Cloud = 4,
        // Names used by the site and the clients of other versions; aliases share the value of the name they repeat.
        [Code("Cloud")] CloudHsm = Cloud,
        [Code("CryptoDevice")] Hardware = CryptoDevice,
        [Code("Cloud")] Hsm = Cloud,
        [Code("CryptoDevice")] PhysicalMedia = CryptoDevice,
        [Code("PC")] File = PC,
        [Code("CryptoDevice")] Pkcs11 = CryptoDevice,
        [Code("Cloud")] Roaming = Cloud,
        [Code("CryptoDevice")] SmartCard = CryptoDevice,
        [Code("CryptoDevice")] Smartcard = CryptoDevice,
        [Code("PC")] SoftToken = PC,
        [Code("PC")] Software = PC,
        [Code("CryptoDevice")] Token = CryptoDevice,
    }
}
