/*
 * Fields shared by the getTermo and getCertificate bodies, serialized by Newtonsoft.Json under
 * camelCase names; unset properties are written as JSON null by default.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	public class BaseRequest
	{
		[Newtonsoft.Json.JsonProperty("certificateId")]
		public string? CertificateId { get; set; }

		[Newtonsoft.Json.JsonProperty("managementPassword")]
		public string? ManagementPassword { get; set; }

		[Newtonsoft.Json.JsonProperty("personalizationPassword")]
		public string? PersonalizationPassword { get; set; }

		[Newtonsoft.Json.JsonProperty("tokenSerial")]
		public string? TokenSerial { get; set; }
	}
}
