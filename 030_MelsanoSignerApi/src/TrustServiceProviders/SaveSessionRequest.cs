/*
 * Session save request from a state and a code; Required rejects null or empty values for both.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.TrustServiceProviders
{
    public class SaveSessionRequest
    {
        [Required]
        public string State { get; set; }

        [Required]
        public string Code { get; set; }
    }
}
