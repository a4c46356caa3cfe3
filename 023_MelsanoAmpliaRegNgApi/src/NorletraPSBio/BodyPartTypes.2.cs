/*
 * Ten fingers and the face as biometric body parts, each with an upper-case serialized name from
 * EnumMember.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum BodyPartTypes
    {
        /// <summary>
        /// Values run 1 to 10 from the left pinky across to the right pinky, so the left thumb is
        /// 5, the right thumb 6, and Face is 11.
        /// </summary>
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
        Face
    }
}
