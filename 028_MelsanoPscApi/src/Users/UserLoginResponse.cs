/*
 * Login response that holds User data beside a nullable UserLoginFailures value.
 */
namespace Melsano.Psc.Api.Users
{
    public class UserLoginResponse : FailableResponse<UserLoginFailures>
    {
        public UserLoginModel User { get; set; }
    }
}
