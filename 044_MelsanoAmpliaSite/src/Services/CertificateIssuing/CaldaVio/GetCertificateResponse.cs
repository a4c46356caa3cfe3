/*
 * Reply to getCertificate. Certificate bytes arrive base64-encoded, and "pendingSignature" fills
 * PendingSignatureRequestData, whose own properties use Newtonsoft's default name matching.
 */
namespace Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio
{
	public class GetCertificateResponse : BaseResponse
	{
		[Newtonsoft.Json.JsonProperty("keyPairId")]
		public string? KeyPairId { get; set; }

		[Newtonsoft.Json.JsonProperty("certificate")]
		public byte[]? Certificate { get; set; }

		[Newtonsoft.Json.JsonProperty("pendingSignature")]
		public PendingSignatureRequestData? PendingSignatureRequestData { get; set; }
	}
}
