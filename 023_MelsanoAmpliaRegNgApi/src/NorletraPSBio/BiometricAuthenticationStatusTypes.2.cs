/*
 * Biometric authentication statuses whose EnumMember values give the upper-case text used by
 * serializers that honor the attribute, such as DataContractSerializer.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum BiometricAuthenticationStatusTypes
    {
        /// <summary>
        /// Ok is 0, so an unset status reads as Ok; the other members run 1 to 8, ending with
        /// Canceled.
        /// </summary>
        [EnumMember(Value = "OK")]
        Ok = 0,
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
