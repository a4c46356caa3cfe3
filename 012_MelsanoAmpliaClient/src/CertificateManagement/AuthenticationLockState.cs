/*
 * Copies an API lock-state model into a read-only client object whose properties can be set only
 * by its internal constructor.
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
        
        /// <summary>
        /// Only code in this assembly can build an instance, so outside callers always receive one
        /// already filled from a model.
        /// </summary>
        internal AuthenticationLockState(AuthenticationLockStateModel model)
        {
            IsLocked = model.IsLocked;
            AttemptsRemaining = model.AttemptsRemaining;
            UnlocksOn = Util.GetTimeFromNow(model.UnlocksIn);
        }
    }
}
