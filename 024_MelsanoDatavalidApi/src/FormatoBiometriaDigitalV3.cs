using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// Formatos permitidos para as biometrias digitais ISO, JPG, PNG, WSQ e PDF
    /// </summary>
    public enum FormatoBiometriaDigitalV3
    {
        /// <summary>
        /// Png is 2 and Jpg is 3 here, the reverse of FormatoBiometriaDigitalV5, so map them by
        /// name.
        /// </summary>
        [EnumMember(Value = "ISO")]
        Iso = 1,
        [EnumMember(Value = "PNG")]
        Png = 2,
        [EnumMember(Value = "JPG")]
        Jpg = 3,
        [EnumMember(Value = "WSQ")]
        Wsq = 4

    }
}
