/*
 * Describes a discovered client by id, display name and status, all required strings.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.OAuthClients
{
    public class ClientDiscoveryModel
    {
        [Required]
        public string ClientId { get; set; }

        [Required]
        public string DisplayName { get; set; }

        [Required]
        public string Status { get; set; }
    }
}
