/*
 * Returns the affected client's id, serialized as client_id and required.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.OAuthClients
{
    public class ClientMaintenanceModel
    {
        [Required]
        [JsonProperty("client_id")]
        public string ClientId { get; set; }
    }
}
