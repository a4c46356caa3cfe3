/*
 * Submits an email factor code together with a flag to ignore lockout.
 */
namespace Grant.Id.Api.Users
{
    public class UserEmailFactorVerificationRequest
    {
        public string Code { get; set; }
        public bool IgnoreLockout { get; set; }
    }
}
