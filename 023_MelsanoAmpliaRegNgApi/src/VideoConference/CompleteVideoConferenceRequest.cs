/*
 * An empty body type: completing a video conference sends no fields.
 */
namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class CompleteVideoConferenceRequest
    {
    }
}
