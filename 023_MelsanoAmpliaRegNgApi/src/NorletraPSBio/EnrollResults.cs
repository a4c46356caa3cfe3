/*
 * A single enrollment outcome, Ok = 1, serialized as "OK".
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum EnrollResults
    {
        [EnumMember(Value = "OK")]
        Ok = 1,
    }
}
