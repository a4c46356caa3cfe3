/*
 * Social name update, capped at 200 characters and allowed to be null.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Users
{
    public class UserSocialNameModel
    {
        [MaxLength(200)]
        public string SocialName { get; set; }
    }
}
