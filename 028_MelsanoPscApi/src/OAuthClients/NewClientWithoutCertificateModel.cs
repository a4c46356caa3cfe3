/*
 * Returns the new client's credentials along with a required status and a required message.
 */
using Newtonsoft.Json;

using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.OAuthClients
{
    public class NewClientWithoutCertificateModel : BaseNewClientModel
    {

        [Required]
        [JsonProperty("status")]
        public string Status { get; set; }

        [Required]
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
