/*
 * Combines an authentication response with a session object supplied by the caller into a
 * read-only result. The success flag, failure reason and session lifetime are copied as they are,
 * and any lock state is converted to the client's AuthenticationLockState.
 */
using System;
using Melsano.Amplia.Api.ManagedCertificates;

namespace Melsano.Amplia.Client.CertificateManagement
{
    public class AuthenticationResult
    {
        public bool Success { get; private set; }
        public ManagedCertificateAuthenticationFailures? Failure { get; private set; }
        public ManagedCertificateSession Session { get; private set; }
        public TimeSpan? SessionLifetime { get; private set; }
        public AuthenticationLockState LockState { get; private set; }

        internal AuthenticationResult(
            ManagedCertificateAuthenticationResponse response,
            ManagedCertificateSession session)
        {
            Success = response.Success;
            Failure = response.Failure;
            // The session is taken from the constructor argument rather than from the response.
            Session = session;
            SessionLifetime = response.SessionLifetime;
            // A null LockState stays null here, because the AuthenticationLockState constructor
            // reads the model's fields without a null check.
            LockState = response.LockState != null ? new AuthenticationLockState(response.LockState) : null;
        }
    }
}
