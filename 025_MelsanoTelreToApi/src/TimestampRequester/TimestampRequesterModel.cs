/*
 * Extends a requester summary with a URL, a TSA policy id and authentication details: the basic
 * username and an SSL certificate summary.
 */
namespace Melsano.TelreTo.Api.TimestampRequester
{
	public class TimestampRequesterModel : TimestampRequesterSummary
	{
		public string Url { get; set; }
		public string TsaPolicyId { get; set; }
		public AuthenticationMethods AuthenticationMethod { get; set; }
		public string BasicUsername { get; set; }
		public CertificateSummary SslCertificate { get; set; }
	}
}
