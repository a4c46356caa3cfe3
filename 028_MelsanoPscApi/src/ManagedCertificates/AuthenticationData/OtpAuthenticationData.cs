/*
 * Authenticates with a one-time password by adding an OtpClientId and OtpValue to the base data.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.ManagedCertificates.AuthenticationData
{
    public class OtpAuthenticationData : AuthenticationData
    {
        
        [Required]
        public Guid OtpClientId { get; set; }

        [Required]
        public string OtpValue { get; set; }
    }
}
