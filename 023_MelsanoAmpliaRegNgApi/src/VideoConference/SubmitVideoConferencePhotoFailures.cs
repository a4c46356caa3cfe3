/*
 * Names the ways a video conference photo submission can fail.
 */
namespace Melsano.AmpliaRegNg.Api.VideoConference
{
	public enum SubmitVideoConferencePhotoFailures
	{
        /// <summary>
        /// Numbering starts at 1, so the default value 0 names no failure.
        /// </summary>
        Unprocessable = 1,
		NotAvailable,
		LowSimilarity,
	}
}
