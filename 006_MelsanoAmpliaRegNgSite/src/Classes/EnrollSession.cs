/*
 * Session payload holding an order number, rebuilt from JSON by Deserialize.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class EnrollSession : ApiSession
{
	public string OrderNumber { get; set; }
	public static EnrollSession Deserialize(string serialized) {
		return JsonConvert.DeserializeObject<EnrollSession>(serialized);
	}
}
