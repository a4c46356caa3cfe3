/*
 * Video conference switch plus the URL of an external API.
 */
namespace Melsano.AmpliaRegNg.Api.Configuration
{
    public class VideoConferenceConfigModel
    {
        public bool Enabled { get; set; }

        public string ExternalApiUrl { get; set; }
    }
}
