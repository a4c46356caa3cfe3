/*
 * Opens a public key authentication for an application; ApplicationId carries the
 * RequiredNonDefault attribute and the certificate bytes carry Required.
 */
using Melsano.DataAnnotations;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Spa.Api.PublicKeyAuthentication
{
    public class StartPublicKeyAuthenticationRequest
    {
        [RequiredNonDefault]
        public Guid ApplicationId { get; set; }

        [Required]
        public byte[] CertificateContent { get; set; }
    }
}
