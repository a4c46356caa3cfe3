using Melsano.DataAnnotations;

namespace Melsano.AmpliaRegNg.Api
{
    /// <summary>
    /// Codes PR and PA mean different members in NotificationTypes.
    /// </summary>
    public enum IssueTypes
    {
        [Code("PR")]
        Presential = 1,
        [Code("VC")]
        VideoConference = 2,
        [Code("PA")]
        PreApproved = 3,
        [Code("VI")]
        VideoIdentification = 4,
        [Code("OI")]
        OnlineIssuance = 5,
    }
}
