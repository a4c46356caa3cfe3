/*
 * Enrollment result with a single member, Ok, serialized as OK and valued 1.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum EnrollResults
    {
        [EnumMember(Value = "OK")]
        Ok = 1
    }
}
