/*
 * Digital signature check outcomes with serialized names from EnumMember; NoSignature is 0 and
 * therefore the default, and InvalidIntegrity is 4.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum DigitalSignatureStatusTypes
    {
        [EnumMember(Value = "NO_SIGNATURE")]
        NoSignature = 0,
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
