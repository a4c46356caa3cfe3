/*
 * Creation payload adding a required host and a required audience, serialized as aud, to the base
 * client fields.
 */
using Newtonsoft.Json;

using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.OAuthClients
{
    public class NewClientWithCertificateData : BaseNewClientData
    {
        [Required]
        [JsonProperty("host")]
        public string Host { get; set; }

        [Required]
        [JsonProperty("aud")]
        public string Audience { get; set; }

    }
}
