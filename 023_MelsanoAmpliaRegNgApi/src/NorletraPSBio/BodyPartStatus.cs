/*
 * Per-body-part statuses. The first five carry EnumMember wire names and run from 1 to 5. The
 * site's members, from 6 to 13, are plain explicit values with no wire name of their own.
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
        LowQuality,
        [EnumMember(Value = "DUPLICATE")]
        Duplicate,
        // Members the site (006) uses.
        Acquisitioned = 6,
        Enrolled = 7,
        NewFingerEnrolled = 8,
        Success = 9,
        Acquired = 10,
        AlreadyRegistered = 11,
        PermanentlyAbsent = 12,
        Temporarily_Absent = 13,
    }
}
