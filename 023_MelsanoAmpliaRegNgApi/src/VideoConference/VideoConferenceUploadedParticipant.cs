/*
 * Participant name, avatar and id, all as strings.
 */
namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class VideoConferenceUploadedParticipant
    {
        public string Name { get; set; }

        public string Avatar { get; set; }

        public string Id { get; set; }
    }
}
