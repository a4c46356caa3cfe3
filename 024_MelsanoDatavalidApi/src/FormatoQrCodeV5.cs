using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.Datavalid.Api
{
    /// <summary>
    /// Formatos disponíveis para o QR Code:
    /// JPG
    /// PDF
    /// PNG
    /// RAW
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FormatoQrCodeV5
    {
        /// <summary>
        /// The JSON carries the EnumMember text, e.g. Raw is written as "RAW". The numbers are
        /// never sent.
        /// </summary>
        [EnumMember(Value = "JPG")]
        Jpg = 1,
        [EnumMember(Value = "PDF")]
        Pdf = 2,
        [EnumMember(Value = "PNG")]
        Png = 3,
        [EnumMember(Value = "RAW")]
        Raw = 4
    }
}
