/*
 * Reasons sending certificate issue instructions can fail: cooling down, or the order not waiting
 * issue.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum SendCertificateIssueInstructionsFailures
    {
        CoolingDown = 1,
        NotWaitingIssue = 2
    }
}
