namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    /// <summary>
    /// Outcome of a face authentication during a video conference and the attempts left.
    /// </summary>
    public class VideoConferenceFaceAuthenticationResponse : FailableResponse<VideoConferenceFaceAuthenticationFailures>
    {
        public int AttemptsRemaining { get; set; }
    }
}
