/*
 * Reply to getTermo; the base64 "Termo" field is decoded into bytes.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	public class GetTermoResponse : BaseResponse
	{
		[Newtonsoft.Json.JsonProperty("Termo")]
		public byte[]? Termo { get; set; }
	}
}
