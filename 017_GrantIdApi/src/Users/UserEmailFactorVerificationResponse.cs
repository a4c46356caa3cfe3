/*
 * Reports whether the code verified, plus a lockout status with attempts left.
 */
namespace Grant.Id.Api.Users
{
    public class UserEmailFactorVerificationResponse
    {
        public bool IsVerified { get; set; }
        public UserLockoutStatusResponse Lockout { get; set; }
    }
}
