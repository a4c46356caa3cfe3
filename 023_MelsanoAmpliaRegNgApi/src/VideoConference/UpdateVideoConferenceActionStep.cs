/*
 * Request body that sets the conference to one action step.
 */
namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class UpdateVideoConferenceActionStep
    {
        public VideoConferenceActionSteps Step { get; set; }
    }
}
