/*
 * Same formats as FormatoBiometriaDigital plus Iso at 1, which shifts the numbers: casting
 * FormatoBiometriaDigital.Png (1) to this type gives Iso, not Png.
 */
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    public enum FormatoBiometriaDigitalV3
    {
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
