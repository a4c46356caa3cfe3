/*
 * Sets a new password through an AccountRecoverySession, both values required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Users
{
    public class UserRecoveryData
    {
        [Required]
        public string AccountRecoverySession { get; set; }

        [Required]
        public string NewPassword { get; set; }
    }
}
