/*
 * Verification outcomes numbered 1 to 3, with serialized text supplied by EnumMember.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum VerifyResults
    {
        [EnumMember(Value = "MATCH")]
        Match = 1,
        [EnumMember(Value = "NO MATCH")]
        NoMatch,
        [EnumMember(Value = "NOT_APPLICABLE")]
        NotApplicable
    }
}
