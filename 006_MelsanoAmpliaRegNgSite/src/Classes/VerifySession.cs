using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class VerifySession : ApiSession
{
	public string OrderNumber { get; set; }

	public static VerifySession Deserialize(string serialized) {
		return JsonConvert.DeserializeObject<VerifySession>(serialized);
	}
}
