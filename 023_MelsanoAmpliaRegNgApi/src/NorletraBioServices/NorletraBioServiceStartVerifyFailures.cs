/*
 * Failures for starting a verification; WaitingApproval implicitly takes 2, and the two later
 * members are pinned to 3 and 4.
 */
namespace Melsano.AmpliaRegNg.Api.NorletraBioServices
{
    public enum NorletraBioServiceStartVerifyFailures
    {
        NotEnrolled = 1,
        WaitingApproval,
        // Members the site (006) uses.
        AgentNotEnrolled = 3,
        InvalidEnrollmentStatus = 4,
    }
}
