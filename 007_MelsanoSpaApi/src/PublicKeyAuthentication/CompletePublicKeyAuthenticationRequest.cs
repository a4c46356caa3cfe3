/*
 * Carries the signature bytes that complete a public key authentication, marked required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api.PublicKeyAuthentication
{
    public class CompletePublicKeyAuthenticationRequest
    {
        [Required]
        public byte[] Signature { get; set; }
    }
}
