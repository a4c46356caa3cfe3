/*
 * Biometric service operation kinds, numbered 1 to 7, each carrying a serialized EnumMember name
 * and a separate short Code string.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum NorletraPSBioOperationTypes
    {
        /// <summary>
        /// The EnumMember text and the Code string differ for every member, so code that maps text
        /// back to a member must know which of the two it holds.
        /// </summary>
        [EnumMember(Value = "ENROLL"), Melsano.DataAnnotations.Code("ERL")]
        Enroll = 1,
        [EnumMember(Value = "UPDATE"), Melsano.DataAnnotations.Code("UPT")]
        Update,
        [EnumMember(Value = "IDENTIFY"), Melsano.DataAnnotations.Code("IDT")]
        Identify,
        [EnumMember(Value = "VERIFY"), Melsano.DataAnnotations.Code("VRF")]
        Verify,
        [EnumMember(Value = "SEARCH"), Melsano.DataAnnotations.Code("SCH")]
        Search,
        [EnumMember(Value = "DELETE"), Melsano.DataAnnotations.Code("DLT")]
        Delete,
        [EnumMember(Value = "IDN_QUERY"), Melsano.DataAnnotations.Code("IDNQ")]
        IdnQuery,
    }
}
