/*
 * Lists the formats for QR code validation input. JPEG and TXT are aliases of JPG and RAW with the
 * same EnumMember text, so output is identical whichever name a caller uses.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.SerproClient.Api;

[JsonConverter(typeof(StringEnumConverter))]
public enum QRCodeValidationFormat
{
    [EnumMember(Value = "JPG")]
    JPG,

    [EnumMember(Value = "PNG")]
    PNG,

    [EnumMember(Value = "PDF")]
    PDF,

    /// <summary>
    /// RAW is the only format here that is not also a face liveness format.
    /// </summary>
    [EnumMember(Value = "RAW")]
    RAW,

    // Names the site (006) uses for the same formats.
    [EnumMember(Value = "JPG")]
    JPEG = JPG,

    [EnumMember(Value = "RAW")]
    TXT = RAW,
}
