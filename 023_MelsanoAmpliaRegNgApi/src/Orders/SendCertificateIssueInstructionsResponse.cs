/*
 * Result of sending issue instructions, with failures and a nullable CanResendIn.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class SendCertificateIssueInstructionsResponse: FailableResponse<SendCertificateIssueInstructionsFailures>
    {
        public int? CanResendIn { get; set; }
    }
}
