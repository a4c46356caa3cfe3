/*
 * Body for getTermo. Its two key fields use PascalCase JSON names, "HashChavePublica" and
 * "ChavePublica", unlike the camelCase names it inherits.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	public class GetTermoRequest : BaseRequest
	{
		[Newtonsoft.Json.JsonProperty("HashChavePublica")]
		public byte[]? HashChavePublica { get; set; }

		[Newtonsoft.Json.JsonProperty("ChavePublica")]
		public byte[]? ChavePublica { get; set; }

		[Newtonsoft.Json.JsonProperty("clientSignature")]
		public string? ClientSignature { get; set; }
	}
}
