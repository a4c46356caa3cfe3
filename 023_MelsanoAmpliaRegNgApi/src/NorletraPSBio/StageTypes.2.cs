/*
 * Processing stages of a biometric request, each pinned to an explicit value from 0 to 9 with an
 * upper-case serialized name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Api.NorletraPSBio
{
    public enum StageTypes
    {
        /// <summary>
        /// PreProcessing is 0, so an unset stage reads as PreProcessing rather than as an undefined
        /// value.
        /// </summary>
        [EnumMember(Value = "PRE_PROCESSING")]
        PreProcessing = 0,

        [EnumMember(Value = "QUEUE")]
        Queue = 1,

        /// <summary>
        /// IdnQuery is 2 here but 7 in the operation types; only the IDN_QUERY text is shared.
        /// </summary>
        [EnumMember(Value = "IDN_QUERY")]
        IdnQuery = 2,

        [EnumMember(Value = "VERIFY_LOCAL")]
        VerifyLocal =3,

        [EnumMember(Value = "IDENTIFY_LOCAL")]
        IdentifyLocal = 4,

        [EnumMember(Value = "IDENTIFY_CACHE")]
        IdentifyCache = 5,

        [EnumMember(Value = "IDENTIFY_REMOTE")]
        IdentifyRemove = 6,

        [EnumMember(Value = "IDENTIFY_BLACK_LIST")]
        IdentifyBlackList = 7,

        [EnumMember(Value = "FINISH")]
        Finish = 8,

        [EnumMember(Value = "WAITING_RESPONSE")]
        WaitingResponse = 9,
    }
}
