/*
 * Reply to getCertificateDetails. Newtonsoft reads the base64 "dadosExibicao" string into bytes,
 * and CsrData holds two string maps read from the "DNS" and "ONS" fields.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	public class GetCertificateDetailsResponse : BaseResponse
	{
		[Newtonsoft.Json.JsonProperty("dadosExibicao")]
		public byte[]? DadosExibicao { get; set; }

		[Newtonsoft.Json.JsonProperty("dadosCSR")]
		public CsrData? DadosCsr { get; set; }

		[Newtonsoft.Json.JsonProperty("celular")]
		public string? Celular { get; set; }
	}


	public class CsrData
	{

		[Newtonsoft.Json.JsonProperty("DNS")]
		public Dictionary<string, string>? Dns { get; set; }

		[Newtonsoft.Json.JsonProperty("ONS")]
		public Dictionary<string, string>? Ons { get; set; }
	}
}
