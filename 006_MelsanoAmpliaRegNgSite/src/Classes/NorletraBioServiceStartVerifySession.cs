/*
 * Session state for starting a Norletra bio service verification: the BodyPartTypes value and the
 * registration agent's id. Deserialize rebuilds it from its JSON string.
 */
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class NorletraBioServiceStartVerifySession : ApiSession
{
	public BodyPartTypes BodyPartType { get; set; }

	public Guid RegistrationAgentId { get; set; }

	public static NorletraBioServiceStartVerifySession Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<NorletraBioServiceStartVerifySession>(serialized);
	}
}
