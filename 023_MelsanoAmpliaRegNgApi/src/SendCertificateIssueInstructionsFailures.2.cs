/*
 * Instruction sending failures: CoolingDown is 1, NotWaitingIssue is 2.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum SendCertificateIssueInstructionsFailures
    {
        CoolingDown = 1,
        NotWaitingIssue
    }
}
