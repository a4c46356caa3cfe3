/*
 * Session state for revocation: the order number and a pending request letter id, restored from
 * JSON by Deserialize.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class RevocationSession : ApiSession
{
	public string OrderNumber { get; set; }
	public Guid PendingRequestLetterId { get; set; }

	public static RevocationSession Deserialize(string serialized) {
		return JsonConvert.DeserializeObject<RevocationSession>(serialized);
	}
}
