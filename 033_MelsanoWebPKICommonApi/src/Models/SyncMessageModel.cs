/*
 * Data carrier whose four byte-array properties map through Newtonsoft.Json attributes to
 * camel-case names, so the byte arrays travel as base-64 strings.
 */
using Newtonsoft.Json;

namespace Melsano.WebPki.CommonApi.Models {
	public class SyncMessageModel {
		public SyncMessageModel() { }

		[JsonProperty("encodedXY")]
		public byte[] EncodedXY { get; set; }

		[JsonProperty("name")]
		public byte[] Name { get; set; }

		[JsonProperty("deviceType")]
		public byte[] DeviceType { get; set; }

		[JsonProperty("deviceId")]
		public byte[] DeviceId { get; set; }
	}
}
