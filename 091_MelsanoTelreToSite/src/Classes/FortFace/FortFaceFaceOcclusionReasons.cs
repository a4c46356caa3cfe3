/*
 * Reasons a face counts as occluded. EnumMember gives each reason the upper snake case text used
 * by serializers that honor it. Sunglasses is zero, so an unset value reads as Sunglasses.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Melsano.TelreTo.Site.Classes.FortFace
{
    public enum FortFaceFaceOcclusionReasons
    {
        [EnumMember(Value = "SUNGLASSES")]
        Sunglasses = 0,
        [EnumMember(Value = "HANDS_ARMS")]
        HandsArms = 1,
        [EnumMember(Value = "OBJECT")]
        Object = 2,
        [EnumMember(Value = "EYE_REGION")]
        EyeRegion = 3,
        [EnumMember(Value = "INTERNAL_ERROR")]
        InternalError = 4
    }
}
