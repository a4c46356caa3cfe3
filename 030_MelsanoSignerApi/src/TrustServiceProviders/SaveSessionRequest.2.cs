/*
 * Carries the required state and code pair used to save a trust service provider session.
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
