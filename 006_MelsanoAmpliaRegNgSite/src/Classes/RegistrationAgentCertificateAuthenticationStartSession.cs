/*
 * Session state for starting certificate authentication of a registration agent: the agent id and
 * the challenge bytes, restored from JSON by Deserialize.
 */
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class RegistrationAgentCertificateAuthenticationStartSession : ApiSession
{
	public Guid RegistrationAgentId { get; set; }

	public byte[] Challenge { get; set; }

	public static RegistrationAgentCertificateAuthenticationStartSession Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<RegistrationAgentCertificateAuthenticationStartSession>(serialized);
	}
}
