/*
 * Returns a prepared State with the certificate and signature bytes; validation rejects the
 * request if any of the three is null.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.TelreTo.Api.Authentication
{
    public class CompleteAuthenticationRequest
    {
        [Required]
        public string State { get; set; }

        [Required]
        public byte[] Certificate { get; set; }

        [Required]
        public byte[] Signature { get; set; }
    }
}
