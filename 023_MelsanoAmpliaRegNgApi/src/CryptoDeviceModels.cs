using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// DataContract for API CryptoDevices Models
    /// </summary>
    public enum CryptoDeviceModels
    {
        /// <summary>
        /// CryptoDevice Models
        /// </summary>
        [Code("SafeNet")]
        SafeNet = 1,

        /// <summary>
        /// CryptoDevice Models
        /// </summary>
        [Code("SafeSign")]
        SafeSign = 2,

        /// <summary>
        /// CryptoDevice Models
        /// </summary>
        [Code("Bit4id")]
        Bit4id = 3,

        /// <summary>
        /// CryptoDevice Models
        /// </summary>
        [Code("ePass2003")]
        EPass2003 = 4,

        /// <summary>
        /// CryptoDevice Models
        /// </summary>
        [Code("IDGo800")]
        IDGo800 = 5,
    }
}
