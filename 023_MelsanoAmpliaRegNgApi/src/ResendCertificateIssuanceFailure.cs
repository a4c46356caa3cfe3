/*
 * Two named reasons a resend can fail, used as the nullable Failure value on the resend response.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum ResendCertificateIssuanceFailure
    {
        Cooldown,
        NoWaitingIssue
    }
}
