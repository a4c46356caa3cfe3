using System;

namespace Melsano.AmpliaRegNg.Api.Orders {
    /// <summary>
    /// Face authentication of the holder during the video conference: whether it is required, the
    /// last session and its outcome, and the attempts left.
    /// </summary>
    public class FaceAuthenticationModel {
        public bool Required { get; set; }
        public Guid? SessionId { get; set; }
        public bool Succeeded { get; set; }
        public DateTimeOffset? Date { get; set; }
        public int Count { get; set; }
        public int AttemptsRemaining { get; set; }
        public string TrailUrl { get; set; }
    }
}
