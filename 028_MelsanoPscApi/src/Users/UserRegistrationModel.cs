/*
 * Registration result holding the same fields as the login result plus the new user's Subject.
 */
using System;

namespace Melsano.Psc.Api.Users
{
    public class UserRegistrationModel
    {
        public Guid? DeviceId { get; set; }
        public string Subject { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public bool IsEmailConfirmed { get; set; }
    }
}
