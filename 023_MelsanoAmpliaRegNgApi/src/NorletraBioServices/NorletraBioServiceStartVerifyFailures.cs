namespace Melsano.AmpliaRegNg.Api.NorletraBioServices
{
    /// <summary>
    /// Numbering starts at 1.
    /// </summary>
    public enum NorletraBioServiceStartVerifyFailures
    {
        NotEnrolled = 1,
        WaitingApproval
    }
}
