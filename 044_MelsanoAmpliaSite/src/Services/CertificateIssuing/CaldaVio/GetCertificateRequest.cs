/*
 * Body for getCertificate, adding CSR and signature bytes to BaseRequest. Byte arrays are sent as
 * base64 strings; TermoRenovacaoXmlSignature is sent as plain text.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	public class GetCertificateRequest : BaseRequest
	{
		[Newtonsoft.Json.JsonProperty("csr")]
		public byte[]? Csr { get; set; }

		[Newtonsoft.Json.JsonProperty("termoSignature")]
		public byte[]? TermoSignature { get; set; }

		[Newtonsoft.Json.JsonProperty("termoRenovacaoXmlSignature")]
		public string? TermoRenovacaoXmlSignature { get; set; }
	}
}
