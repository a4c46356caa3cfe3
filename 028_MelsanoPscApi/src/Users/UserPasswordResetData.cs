/*
 * Changes a password given the current one and a new one, both required.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Users
{
    public class UserPasswordResetData
    {
        [Required]
        public string CurrentPassword { get; set; }

        [Required]
        public string NewPassword { get; set; }
    }
}
