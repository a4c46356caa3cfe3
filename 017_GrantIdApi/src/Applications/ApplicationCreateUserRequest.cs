/*
 * Carries what creating a user in an application needs: identity and contact fields, an optional
 * password, email-confirmed and set-password-email flags, a return URL and ClaimModel claims.
 */
using Grant.Id.Api.Models;
using System.Collections.Generic;

namespace Grant.Id.Api.Applications
{
    public class ApplicationCreateUserRequest
    {
        public string Name { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool IsEmailConfirmed { get; set; }
        public bool SendSetPasswordEmail { get; set; }
        public string ReturnUrl { get; set; }
        public List<ClaimModel> Claims { get; set; }
    }
}
