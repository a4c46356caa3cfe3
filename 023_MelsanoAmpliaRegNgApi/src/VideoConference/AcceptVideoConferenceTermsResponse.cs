namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    /// <summary>
    /// Returned after the terms are accepted.
    /// </summary>
    public class AcceptVideoConferenceTermsResponse
    {
        /// <summary>
        /// Join access ticket to the video conference (read-only).
        /// </summary>
        public string JoinAccessTicket { get; set; }
    }
}
