/*
 * Lists four source values, each tagged with a two-letter Code and an EnumMember string used when
 * the value is serialized.
 */
using Melsano.DataAnnotations;
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Site.Services.NorletraPSBio
{
    public enum NorletraPSBioSources
    {
        /// <summary>
        /// Values start at 1, so default(NorletraPSBioSources), which is 0, matches no member.
        /// </summary>
        [Code("LO")]
        [EnumMember(Value = "LOCAL")]
        Local = 1,

        [Code("HL")]
        [EnumMember(Value = "HUB-LOCAL")]
        HubLocal = 2,

        [Code("HC")]
        [EnumMember(Value = "HUB-CACHE")]
        HubCache = 3,

        [Code("PB")]
        [EnumMember(Value = "PSBIO")]
        PSBio = 4
    }
}
