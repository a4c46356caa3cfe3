/*
 * Holds the latest uploaded image as a single data-URL string.
 */
namespace Melsano.AmpliaRegNg.Api.VideoConference
{
    public class LatestUploadedImageDataResponse
    {
        public string ImageDataUrl { get; set; }

    }
}
