/*
 * Lists the file formats accepted for face liveness images. StringEnumConverter writes each member
 * as its EnumMember text, so JPEG, sharing JPG's value and text, is written as "JPG".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.SerproClient.Api;

[JsonConverter(typeof(StringEnumConverter))]
public enum BiometryFaceLivenessFormat
{
    [EnumMember(Value = "JPG")]
    JPG,
    [EnumMember(Value = "PNG")]
    PNG,
    [EnumMember(Value = "PDF")]
    PDF,
    // The name the site (006) uses.
    [EnumMember(Value = "JPG")]
    JPEG = JPG,
}
