/*
 * Wraps API authentication responses in read-only client objects. AuthenticationResult copies the
 * response's outcome fields, takes the session as a separate argument, and converts an optional
 * lock state into AuthenticationLockState. That lock state stores UnlocksOn from the model's
 * UnlocksIn via Util.GetTimeFromNow. Both constructors are internal.
 */
using System;
using Melsano.Amplia.Api.ManagedCertificates;

namespace Melsano.Amplia.Client.CertificateManagement
{
    public class AuthenticationLockState
    {
        public bool IsLocked { get; private set; }

        public int AttemptsRemaining { get; private set; }

        public DateTimeOffset? UnlocksOn { get; private set; }

        internal AuthenticationLockState(AuthenticationLockStateModel model)
        {
            this.IsLocked = model.IsLocked;
            this.AttemptsRemaining = model.AttemptsRemaining;
            this.UnlocksOn = Util.GetTimeFromNow(model.UnlocksIn);
        }
    }

    public class AuthenticationResult
    {
        public bool Success { get; private set; }

        public ManagedCertificateAuthenticationFailures? Failure { get; private set; }

        public ManagedCertificateSession Session { get; private set; }

        public TimeSpan? SessionLifetime { get; private set; }

        public AuthenticationLockState LockState { get; private set; }

        internal AuthenticationResult(ManagedCertificateAuthenticationResponse response, ManagedCertificateSession session)
        {
            this.Success = response.Success;
            this.Failure = response.Failure;
            // The session comes from the caller rather than the response.
            this.Session = session;
            this.SessionLifetime = response.SessionLifetime;
            // A missing lock state stays null instead of becoming an empty object, so callers must
            // null-check LockState.
            this.LockState = response.LockState != null
                ? new AuthenticationLockState(response.LockState)
                : null;
        }
    }
}
