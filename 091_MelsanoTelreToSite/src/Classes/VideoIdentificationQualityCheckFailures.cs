using Melsano.DataAnnotations;

namespace Melsano.TelreTo.Site.Classes
{
    /// <summary>
    /// Stored by Code; each failure is independent of the others.
    /// </summary>
    public enum VideoIdentificationQualityCheckFailures
    {
        /// <summary>
        /// Failure: No audio track was captured during the video identification session.
        /// </summary>
        [Code("AUDIO")]
        MissingAudioTrack = 1,
        /// <summary>
        /// Failure: Liveness challenge 2d was not successful for any of the captured photos.
        /// </summary>
        [Code("LV2DF")]
        Liveness2dFailed = 2,
        /// <summary>
        /// Failure: Face matching between document face and session face was not successful.
        /// </summary>
        [Code("FM2DF")]
        FaceMatch2dFailed = 3
    }
}
