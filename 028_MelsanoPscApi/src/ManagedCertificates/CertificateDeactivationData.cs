/*
 * Deactivation request carrying a required SmsAuthenticationSession and a PairedUserId, which
 * reads Guid.Empty when omitted.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.ManagedCertificates
{
    public class CertificateDeactivationData
    {
        [Required]
        public string SmsAuthenticationSession { get; set; }
        
        public Guid PairedUserId { get; set; }
    }
}
