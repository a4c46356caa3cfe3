using Melsano.AmpliaRegNg.Api;
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class PreValidationLiveness3dSession : ApiSession
{
	/// <summary>
	/// OrderId and LivenessSessionId both become Guid.Empty when missing from the stored JSON.
	/// </summary>
	public Guid OrderId { get; set; }

	/// <summary>
	/// ID da sessão de liveness 3D da etapa atual.
	/// </summary>
	public Guid LivenessSessionId { get; set; }

	public static PreValidationLiveness3dSession Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<PreValidationLiveness3dSession>(serialized);
	}
}
