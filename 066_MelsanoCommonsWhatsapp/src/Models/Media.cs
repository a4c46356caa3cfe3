/*
 * Describes a media item by id, hash, file name, caption and type.
 */
using Newtonsoft.Json;

namespace Melsano.Commons.Whatsapp.Models
{
    public class Media
    {
        public string Caption { get; set; }

        public string Sha256 { get; set; }

        public string Filename { get; set; }

        public bool Animated { get; set; } = false;

        public string Id { get; set; }

        /// <summary>
        /// Maps the snake_case mime_type key, while the other properties rely on default name
        /// matching.
        /// </summary>
        [JsonProperty("mime_type")]
        public string MimeType { get; set; }
    }
}
