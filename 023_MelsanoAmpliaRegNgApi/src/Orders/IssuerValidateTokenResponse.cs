/*
 * Failable response that adds the certificate format and an OtpState string.
 */
using Melsano.Amplia.Api;

namespace Melsano.AmpliaRegNg.Api.Orders {
    public class IssuerValidateTokenResponse : FailableResponse<IssuerValidateTokenFailures> {
        public CertificateFormats CertificateFormat { get; set; }
        public string OtpState { get; set; }
    }
}
