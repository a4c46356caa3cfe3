/*
 * Lock state made of a locked flag, a remaining-attempts count and a nullable UnlocksIn value.
 */
namespace Melsano.AmpliaRegNg.Api.Orders {
    public class AuthenticationLockStateModel {
        public bool IsLocked { get; set; }
        public int AttemptsRemaining { get; set; }
        public int? UnlocksIn { get; set; }
    }
}
