/*
 * Session payload holding an order number, restored from its JSON string with Newtonsoft.Json by
 * Deserialize.
 */
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class DownloadCertificateSession : ApiSession
{
	public string OrderNumber { get; set; }
	public static DownloadCertificateSession Deserialize(string serialized)
	{
		return JsonConvert.DeserializeObject<DownloadCertificateSession>(serialized);
	}
}
