/*
 * Authentication statuses mapped to upper-case wire names through EnumMember, such as
 * "WAITING_RESPONSE". With no explicit start, Ok is 0 and is therefore also what an unset field
 * holds; Canceled ends the list at 8.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum BiometricAuthenticationStatusTypes
    {
        [EnumMember(Value = "OK")]
        Ok,
        [EnumMember(Value = "UNKNOWN")]
        Unkown,
        [EnumMember(Value = "FRAUD")]
        Fraud,
        [EnumMember(Value = "ERROR")]
        Error,
        [EnumMember(Value = "PENDING")]
        Pending,
        [EnumMember(Value = "LOCAL_ONLY")]
        LocalOnly,
        [EnumMember(Value = "WAITING_RESPONSE")]
        WaitingResponse,
        [EnumMember(Value = "DUPLICATE")]
        Duplicate,
        [EnumMember(Value = "CANCELED")]
        Canceled
    }
}
