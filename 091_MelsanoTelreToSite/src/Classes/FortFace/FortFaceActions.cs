/*
 * Actions that can be run with FortFace, each carrying a Code string and a JSON name. The
 * StringEnumConverter attribute makes Newtonsoft.Json write and read the EnumMember value, such as
 * "update-enroll" for UpdateEnroll, instead of the number.
 */
using Melsano.DataAnnotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Runtime.Serialization;

namespace Melsano.TelreTo.Site.Classes.FortFace
{
    /// <summary>
    /// Renaming a member keeps its JSON form, but changing an EnumMember value changes what is
    /// written and what is accepted on reading.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum FortFaceActions
    {
        [EnumMember(Value = "enroll")]
        [Code("ENR")]
        Enroll = 0,
        [EnumMember(Value = "identify")]
        [Code("IDF")]
        Identify = 1,
        [EnumMember(Value = "search")]
        [Code("SRC")]
        Search = 2,
        [EnumMember(Value = "liveness")]
        [Code("LVN")]
        Liveness = 3,
        [EnumMember(Value = "update-enroll")]
        [Code("UEN")]
        UpdateEnroll = 4,
        [EnumMember(Value = "delete-enroll")]
        [Code("DEN")]
        DeleteEnroll = 5,
        [EnumMember(Value = "document")]
        [Code("DOC")]
        Document = 6,
        [EnumMember(Value = "capture")]
        [Code("CAP")]
        Capture = 7
    }
}
