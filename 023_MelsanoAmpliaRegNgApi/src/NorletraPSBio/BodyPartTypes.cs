/*
 * Body parts a biometric capture covers. The ten fingers are numbered 1 to 10, from the left pinky
 * across to the right pinky, and Face is 11; each has an upper-case EnumMember wire name. The
 * site's short names are aliases, so LHandLittle equals LeftHandPinky (1) and RHandThumb equals
 * RightHandThumb (6). Each alias's Code spells the original member's name, so moving between the
 * two vocabularies is a cast of the same value.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum BodyPartTypes
    {
        [EnumMember(Value = "LEFT_HAND_PINKY")]
        LeftHandPinky = 1,
        [EnumMember(Value = "LEFT_HAND_RING")]
        LeftHandRing,
        [EnumMember(Value = "LEFT_HAND_MIDDLE")]
        LeftHandMiddle,
        [EnumMember(Value = "LEFT_HAND_INDEX")]
        LeftHandIndex,
        [EnumMember(Value = "LEFT_HAND_THUMB")]
        LeftHandThumb,
        [EnumMember(Value = "RIGHT_HAND_THUMB")]
        RightHandThumb,
        [EnumMember(Value = "RIGHT_HAND_INDEX")]
        RightHandIndex,
        [EnumMember(Value = "RIGHT_HAND_MIDDLE")]
        RightHandMiddle,
        [EnumMember(Value = "RIGHT_HAND_RING")]
        RightHandRing,
        [EnumMember(Value = "RIGHT_HAND_PINKY")]
        RightHandPinky,
        [EnumMember(Value = "FACE")]
        Face,
        // Members the site (006) uses.
        [global::Melsano.DataAnnotations.Code("Face")] FaceImage = Face,
        [global::Melsano.DataAnnotations.Code("Face")] FacialPhoto = Face,
        [global::Melsano.DataAnnotations.Code("LeftHandIndex")] LHandIndex = LeftHandIndex,
        [global::Melsano.DataAnnotations.Code("LeftHandPinky")] LHandLittle = LeftHandPinky,
        [global::Melsano.DataAnnotations.Code("LeftHandMiddle")] LHandMiddle = LeftHandMiddle,
        [global::Melsano.DataAnnotations.Code("LeftHandRing")] LHandRing = LeftHandRing,
        [global::Melsano.DataAnnotations.Code("LeftHandThumb")] LHandThumb = LeftHandThumb,
        [global::Melsano.DataAnnotations.Code("RightHandIndex")] RHandIndex = RightHandIndex,
        [global::Melsano.DataAnnotations.Code("RightHandPinky")] RHandLittle = RightHandPinky,
        [global::Melsano.DataAnnotations.Code("RightHandMiddle")] RHandMiddle = RightHandMiddle,
        [global::Melsano.DataAnnotations.Code("RightHandRing")] RHandRing = RightHandRing,
        [global::Melsano.DataAnnotations.Code("RightHandThumb")] RHandThumb = RightHandThumb,
    }
}
