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
        /// <summary>
        /// Codes are two letters each; a new member needs a code not already used in this enum.
        /// </summary>
        [Code("CD")]
        CryptoDevice = 2,
        [Code("CL")]
        Cloud = 3,
        [Code("AS")]
        Adss = 4
    }
}
