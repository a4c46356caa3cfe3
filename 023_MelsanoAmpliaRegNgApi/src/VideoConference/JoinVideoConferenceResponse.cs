/*
 * Everything a participant needs to join: connection info, display names and contacts for
 * authority, agent and holder, and two ticket strings, one for actions and one for image upload.
 */
namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class JoinVideoConferenceResponse
    {
        public VideoConferenceInfo VideoConferenceInfo { get; set; }

        public string AuthorityName { get; set; }

        public string AgentName { get; set; }

        public string AuthorityEmail { get; set; }

        public string AuthorityPhone { get; set; }

        public string HolderName { get; set; }

        public string HolderIdentifier { get; set; }

        public string ActionTicket { get; set; }

        public string UploadImageTicket { get; set; }
    }
}
