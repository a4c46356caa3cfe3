/*
 * Login input: required email and password, an optional CertificateIssueSession, and optional
 * DeviceData for the device logging in.
 */
using Melsano.Psc.Api.Devices;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Users
{
    public class UserLoginData
    {
        [Required]
        public string Email { get; set; }

        [Required]
        public string Password { get; set; }

        public string CertificateIssueSession { get; set; }

        public DeviceData Device { get; set; }
    }
}
