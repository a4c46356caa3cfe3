/*
 * Session payload holding an order id, rebuilt from JSON by Deserialize.
 */
using System;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class IssuerSession : ApiSession
{
	public Guid OrderId { get; set; }

	public static IssuerSession Deserialize(string serialized) {
		return JsonConvert.DeserializeObject<IssuerSession>(serialized);
	}
}
