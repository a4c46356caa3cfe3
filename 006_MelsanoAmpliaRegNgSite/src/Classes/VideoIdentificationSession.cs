using System;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Classes;

public class VideoIdentificationSession : ApiSession
{
	public Guid OrderId { get; set; }

	public static VideoIdentificationSession Deserialize(string serialized) {
		return JsonConvert.DeserializeObject<VideoIdentificationSession>(serialized);
	}
}
