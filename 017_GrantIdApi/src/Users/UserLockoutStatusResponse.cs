/*
 * Lockout status reduced to the integer number of attempts left.
 */
namespace Grant.Id.Api.Users
{
    public class UserLockoutStatusResponse
    {
        public int AttemptsLeft { get; set; }
    }
}
