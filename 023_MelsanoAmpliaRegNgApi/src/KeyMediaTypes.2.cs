/*
 * Media that can hold a key, numbered 1 to 4, each paired with a two-letter code.
 */
using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api 
{
    public enum KeyMediaTypes
    {
        [Code("PC")]
        PC = 1,

        [Code("CD")]
        CryptoDevice = 2,

        [Code("CL")]
        Cloud = 3,

        [Code("AS")]
        Adss = 4,
    }
}
