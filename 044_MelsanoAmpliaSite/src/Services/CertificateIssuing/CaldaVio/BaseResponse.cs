/*
 * Status part of every CaldaVio reply; CaldaVioClient checks Code against ResponseCodes.Success.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	public class BaseResponse
	{
		[Newtonsoft.Json.JsonProperty("code")]
		public int Code { get; set; }

		[Newtonsoft.Json.JsonProperty("message")]
		public string? Message { get; set; }
	}
}
