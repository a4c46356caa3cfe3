/*
 * Session payload holding an order id, restored from its JSON string with Newtonsoft.Json by
 * Deserialize.
 */
using Newtonsoft.Json;
using System;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class BioClientLiveness3dSession : ApiSession
{
	public Guid OrderId { get; set; }

	public static BioClientLiveness3dSession Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<BioClientLiveness3dSession>(serialized);
	}
}
