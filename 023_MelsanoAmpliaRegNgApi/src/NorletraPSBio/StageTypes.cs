/*
 * Processing stages with EnumMember wire names. They are numbered from an explicit 0, so
 * PreProcessing is also the default value. Each later stage counts up by one, ending with
 * WaitingResponse at 9.
 */
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum StageTypes
    {
        [EnumMember(Value = "PRE_PROCESSING")]
        PreProcessing = 0,
        [EnumMember(Value = "QUEUE")]
        Queue,
        [EnumMember(Value = "IDN_QUERY")]
        IdnQuery,
        [EnumMember(Value = "VERIFY_LOCAL")]
        VerifyLocal,
        [EnumMember(Value = "IDENTIFY_LOCAL")]
        IdentifyLocal,
        [EnumMember(Value = "IDENTIFY_CACHE")]
        IdentifyCache,
        [EnumMember(Value = "IDENTIFY_REMOTE")]
        IdentifyRemove,
        [EnumMember(Value = "IDENTIFY_BLACK_LIST")]
        IdentifyBlackList,
        [EnumMember(Value = "FINISH")]
        Finish,
        [EnumMember(Value = "WAITING_RESPONSE")]
        WaitingResponse
    }
}
