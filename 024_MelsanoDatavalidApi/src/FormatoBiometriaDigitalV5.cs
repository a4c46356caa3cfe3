using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// JPG, PNG, WSQ ou PDF. ** WSQ ou PDF em acordo com NSEC.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormatoBiometriaDigitalV5
    {
        /// <summary>
        /// StringEnumConverter writes the EnumMember text. Renaming members is harmless, but
        /// changing these strings changes the JSON.
        /// </summary>
        [EnumMember(Value = "ISO")]
        Iso = 1,
        [EnumMember(Value = "JPG")]
        Jpg = 2,
        [EnumMember(Value = "PNG")]
        Png = 3,
        [EnumMember(Value = "WSQ")]
        Wsq = 4
    }

}
