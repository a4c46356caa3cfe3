using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// Lock state shared by PIN, PUK and SMS authentication.
    /// </summary>
    public class AuthenticationLockStateModel
    {
        /// <summary>
        /// When true, authentication is refused until UnlocksIn elapses.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Number of failed attempts allowed before the lock applies.
        /// </summary>
        public int AttemptsRemaining { get; set; }

        /// <summary>
        /// If IsLocked == true, indicates number in milliseconds for remaining lock duration.
        /// <para>May be null.</para>
        /// </summary>
        public long? UnlocksIn { get; set; }
    }
}
