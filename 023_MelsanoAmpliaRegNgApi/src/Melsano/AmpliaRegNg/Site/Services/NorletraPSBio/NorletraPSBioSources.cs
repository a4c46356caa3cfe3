/*
 * Sources a PSBio result can come from, numbered 1 to 4. Each has a short Code and an EnumMember
 * wire name such as "HUB-LOCAL".
 */
using Melsano.DataAnnotations;
using System.Runtime.Serialization;

namespace Melsano.AmpliaRegNg.Site.Services.NorletraPSBio
{
	public enum NorletraPSBioSources
	{
		[Code("LO")]
		[EnumMember(Value = "LOCAL")]
		Local = 1,

		[Code("HL")]
		[EnumMember(Value = "HUB-LOCAL")]
		HubLocal,

		[Code("HC")]
		[EnumMember(Value = "HUB-CACHE")]
		HubCache,

		[Code("PB")]
		[EnumMember(Value = "PSBIO")]
		PSBio
	}
}
