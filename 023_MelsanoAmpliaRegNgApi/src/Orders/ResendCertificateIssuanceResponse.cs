/*
 * Outcome of a resend request: a success flag, an optional failure reason and an optional numeric
 * wait value.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class ResendCertificateIssuanceResponse
    {
        public bool Success { get; set; }

        public ResendCertificateIssuanceFailure? Failure { get; set; }

        public double? NextResendIn { get; set; }
    }
}
