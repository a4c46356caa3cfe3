/*
 * Names the kinds of key media, each with a Code; most added names are aliases of PC,
 * CryptoDevice, Cloud, Adss or Hsm and repeat that member's code.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// The possible types of key media
    /// </summary>
    public enum KeyMediaTypes
    {
        /// <summary>
        /// Local computer
        /// </summary>
        [Code("PC")]
        PC = 1,
        [Code("CD")]
        CryptoDevice = 2,
        [Code("CL")]
        Cloud = 3,
        [Code("AS")]
        Adss = 4,
        // Members the site (006) uses.
        [Code("PC")] A1 = PC,
        [Code("CD")] A3 = CryptoDevice,
        /// <summary>
        /// A3SmartCloud is its own value 5 with code A3, not an alias of A3, which equals
        /// CryptoDevice (2) and uses CD.
        /// </summary>
        [Code("A3")] A3SmartCloud = 5,
        [Code("AD")] ActiveDirectory = 6,
        [Code("CH")] CloudHardware = 7,
        [Code("C2")] CloudHsmMobileApp = 8,
        [Code("DI")] Disco = 9,
        [Code("CD")] Hardware = CryptoDevice,
        [Code("HC")] HardwareCryptographyModule = 10,
        [Code("HS")] Hsm = 11,
        [Code("CL")] Nuvem = Cloud,
        [Code("AS")] Online = Adss,
        [Code("CD")] SmartCard = CryptoDevice,
        [Code("PC")] Software = PC,
        [Code("CD")] Token = CryptoDevice,
        [Code("AS")] Remote_ADSS = Adss,
        [Code("PC")] File = PC,
        [Code("PC")] StoreSoft = PC,
        [Code("CD")] StoreHard = CryptoDevice,
        [Code("HS")] StoreHsm = Hsm,
        [Code("CL")] StoreCloud = Cloud,
    }
}
