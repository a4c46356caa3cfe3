/*
 * Pairs a user Id with that user's social name.
 */
using System;

namespace Melsano.Signer.Api.Users
{
    public class UserSocialNameItemModel
    {
        public Guid Id { get; set; }

        public string SocialName { get; set; }
    }
}
