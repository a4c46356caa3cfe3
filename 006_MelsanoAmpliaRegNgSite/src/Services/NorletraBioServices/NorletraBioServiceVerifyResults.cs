/*
 * Verify outcomes numbered from 1, serialized as MATCH or NO_MATCH through EnumMember.
 */
using Melsano.AmpliaRegNg.Api.NorletraPSBio;

namespace Melsano.AmpliaRegNg.Site.Services.NorletraBioServices;

public enum NorletraBioServiceVerifyResults
{
    [System.Runtime.Serialization.EnumMember(Value = "MATCH")]
    Match = 1,
    [System.Runtime.Serialization.EnumMember(Value = "NO_MATCH")]
    NoMatch = 2
}
