using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class BioClientLiveness3dCancellationSession : ApiSession
{
	/// <summary>
	/// O ID da videoconferência a ser cancelada.
	/// </summary>
	public Guid VideoconferenceId { get; set; }

	/// <summary>
	/// Rebuilds the session from JSON; malformed input throws a JsonException.
	/// </summary>
	public static BioClientLiveness3dCancellationSession Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<BioClientLiveness3dCancellationSession>(serialized);
	}
}
