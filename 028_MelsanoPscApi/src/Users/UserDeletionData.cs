/*
 * Confirms account deletion with a required Password.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Psc.Api.Users
{
    public class UserDeletionData
    {
        [Required]
        public string Password { get; set; }
    }
}
