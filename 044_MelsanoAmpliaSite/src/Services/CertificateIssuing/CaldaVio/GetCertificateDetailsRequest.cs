/*
 * JSON body for getCertificateDetails. Unlike BaseRequest it sends issuePassword rather than
 * personalizationPassword. Its non-nullable properties stay null until set.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	public class GetCertificateDetailsRequest
	{
		[Newtonsoft.Json.JsonProperty("certificateId")]
		public string CertificateId { get; set; } = null!;

		[Newtonsoft.Json.JsonProperty("managementPassword")]
		public string ManagementPassword { get; set; } = null!;

		[Newtonsoft.Json.JsonProperty("issuePassword")]
		public string IssuePassword { get; set; } = null!;

		[Newtonsoft.Json.JsonProperty("tokenSerial")]
		public string TokenSerial { get; set; } = null!;
	}
}
