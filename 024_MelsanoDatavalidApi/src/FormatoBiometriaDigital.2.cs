/*
 * The EnumMember texts give the upper-case wire strings; numbering starts at 1, so the default 0
 * names no format.
 */
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    public enum FormatoBiometriaDigital
    {
        [EnumMember(Value = "PNG")]
        Png = 1,

        [EnumMember(Value = "JPG")]
        Jpg = 2,

        [EnumMember(Value = "WSQ")]
        Wsq = 3
    }
}
