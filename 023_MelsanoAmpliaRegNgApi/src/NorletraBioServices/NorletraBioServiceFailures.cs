/*
 * Failures of starting and completing a verification. Each enum begins at 1, so 0 names no member.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraBioServices
{
    public enum NorletraBioServiceCompleteVerifyFailures
    {
        NoMatch = 1,
        InvalidFinger
    }

    public enum NorletraBioServiceStartVerifyFailures
    {
        NotEnrolled = 1,
        WaitingApproval

    }
}
