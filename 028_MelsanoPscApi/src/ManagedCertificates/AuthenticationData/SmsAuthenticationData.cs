/*
 * Authenticates through SMS by adding a required SmsAuthenticationSession to the base data.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.ManagedCertificates.AuthenticationData
{
    public class SmsAuthenticationData : AuthenticationData
    {
        [Required]
        public string SmsAuthenticationSession { get; set; }
    }

}
