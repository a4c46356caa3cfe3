/*
 * Registration input shaped like login: required email and password, optional
 * CertificateIssueSession and DeviceData.
 */
using Melsano.Psc.Api.Devices;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Users
{
    public class UserRegistrationData
    {
        [Required]
        public string Email { get; set; }

        [Required]
        public string Password { get; set; }

        public string CertificateIssueSession { get; set; }

        public DeviceData Device { get; set; }
    }
}
