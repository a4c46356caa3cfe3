/*
 * Online issuance start result with failures, the next State, ExpiresIn and the agreement file to
 * sign.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartOnlineIssuanceResponse: FailableResponse<StartOnlineIssuanceFailures>
    {
        public string State { get; set; }
        public int ExpiresIn { get; set; }
        public FileToSign AgreementToSign { get; set; }
    }
}
