using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum VerifyResults
    {
        [EnumMember(Value = "MATCH")]
        Match = 1,
        /// <summary>
        /// This text has a space, not an underscore, and must be matched exactly.
        /// </summary>
        [EnumMember(Value = "NO MATCH")]
        NoMatch,
        [EnumMember(Value = "NOT_APPLICABLE")]
        NotApplicable
    }
}
