/*
 * PSBio operation kinds, each with an EnumMember wire name and a short Code; Enroll through
 * IdnQuery run from 1 to 7 implicitly.
 */
using Melsano.DataAnnotations;
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum NorletraPSBioOperationTypes
    {
        [EnumMember(Value = "ENROLL")]
        [Code("ERL")]
        Enroll = 1,
        [EnumMember(Value = "UPDATE")]
        [Code("UPT")]
        Update,
        [EnumMember(Value = "IDENTIFY")]
        [Code("IDT")]
        Identify,
        [EnumMember(Value = "VERIFY")]
        [Code("VRF")]
        Verify,
        [EnumMember(Value = "SEARCH")]
        [Code("SCH")]
        Search,
        [EnumMember(Value = "DELETE")]
        [Code("DLT")]
        Delete,
        [EnumMember(Value = "IDN_QUERY")]
        [Code("IDNQ")]
        IdnQuery,
        // Members the site (006) uses.
        [Code("ENRO")] Enrollment = 8,
        [Code("VALI")] Validation = 9,
        [Code("COOE")] createOrOverwriteEnrollment = 10,
    }
}
