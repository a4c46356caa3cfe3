/*
 * Subject authentication outcome: a success flag, a nullable failure reason and the authentication
 * lock state.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class SubjectAuthenticationResult
    {
        public bool Success { get; set; }
        public SubjectAuthenticationFailures? Failure { get; set; }
        public AuthenticationLockStateModel LockState { get; set; }
    }
}
