/*
 * Outcomes of a digital signature check, with EnumMember wire names. Implicit numbering from 0
 * makes NoSignature the default value and InvalidIntegrity 4.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum DigitalSignatureStatusTypes
    {
        [EnumMember(Value = "NO_SIGNATURE")]
        NoSignature,
        [EnumMember(Value = "VALID")]
        Valid,
        [EnumMember(Value = "VALID_WARNING")]
        ValidWarning,
        [EnumMember(Value = "INVALID")]
        Invalid,
        [EnumMember(Value = "INVALID_INTEGRITY")]
        InvalidIntegrity
    }
}
