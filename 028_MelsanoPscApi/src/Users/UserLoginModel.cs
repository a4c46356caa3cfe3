/*
 * Login result with access and refresh tokens, the email confirmation state and a nullable device
 * id.
 */
using System;

namespace Melsano.Psc.Api.Users
{
    public class UserLoginModel
    {
        public Guid? DeviceId { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public bool IsEmailConfirmed { get; set; }
    }
}
