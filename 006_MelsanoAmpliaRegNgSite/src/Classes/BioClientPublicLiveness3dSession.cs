/*
 * Public-flow session payload holding an order id, restored from its JSON string with
 * Newtonsoft.Json by Deserialize.
 */
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class BioClientPublicLiveness3dSession : ApiSession
{
	public Guid OrderId { get; set; }

	public static BioClientPublicLiveness3dSession Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<BioClientPublicLiveness3dSession>(serialized);
	}
}
