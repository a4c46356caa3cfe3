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
        CloudHsm = Cloud,
        File = PC,
        Pkcs11 = CryptoDevice,
        Roaming = Cloud,
        SmartCard = CryptoDevice,
        Smartcard = CryptoDevice,
        SoftToken = PC,
        Software = PC,
        Token = CryptoDevice,
    }
}
