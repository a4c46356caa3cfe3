/*
 * Capture status of a body part, numbered 1 to 4, with EnumMember giving the serialized upper-case
 * text.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum BodyPartStatus
    {
        [EnumMember(Value = "AVAILABLE")]
        Available = 1,
        [EnumMember(Value = "UNAVAILABLE")]
        Unavailable,
        [EnumMember(Value = "MISSING")]
        Missing,
        [EnumMember(Value = "LOW_QUALITY")]
        LowQuality
    }
}
