using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;

namespace Melsano.Amplia.Client
{
    /// <summary>
    /// Represents a serializable session associated with a managed certificate API.
    /// </summary>
    public class ApiSession
    {
        /// <summary>
        /// Short JSON names keep the Base-64 text compact; renaming them breaks restoring sessions
        /// serialized earlier.
        /// </summary>
        [JsonProperty("sst")]
        public string State { get; set; }
        /// <summary>
        /// Ignored by JSON because it travels through ExpiresOnUtcTicks, which fixes the offset to
        /// UTC.
        /// </summary>
        [JsonIgnore]
        public DateTimeOffset? ExpiresOn { get; set; }
        /// <summary>
        /// The session expiration (in UTC ticks)
        /// </summary>
        [JsonProperty("exp")]
        public long? ExpiresOnUtcTicks
        {
            get
            {
                return ExpiresOn?.UtcTicks;
            }
            set
            {
                // Ticks are read back with a zero offset, so a time saved as 10:00 at -03:00
                // restores as 13:00 at +00:00, the same instant.
                ExpiresOn = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
            }
        }

        /// <summary>
        /// Header that contains the session state.
        /// </summary>
        internal virtual string StateHeaderName => "X-Session-State";

        /// <summary>
        /// Allows to seriaize the current session so that it can be restored later.
        /// </summary>
        /// <returns>A Base-64 encoded JSON document than can be used to restore the session at a later time.</returns>
        public virtual string Serialize()
        {
            // Serializes the runtime type, so subclass properties are included too.
            var serialized = JsonConvert.SerializeObject(this);

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(serialized));
        }

        /// <summary>
        /// TSession must match the type that was serialized; extra or missing JSON fields are
        /// ignored or left at defaults rather than rejected.
        /// </summary>
        public static TSession Deserialize<TSession>(string serialized) where TSession: ApiSession
        {
            try
            {
                var serializedJson = Encoding.UTF8.GetString(Convert.FromBase64String(serialized));
                return JsonConvert.DeserializeObject<TSession>(serializedJson);
            }
            catch (Exception ex)
            {
                // Bad Base-64, bad UTF-8 JSON and any other parse failure all surface as one
                // FormatException, with the cause kept as the inner exception.
                throw new FormatException("Invalid serialized API session", ex);
            }
        }
    }

    /// <summary>
    /// These subclasses add no members; they exist so each API step accepts only its own session
    /// type.
    /// </summary>
    public class ManagedCertificateIssueSession : ApiSession
    {
    }
    public class ManagedCertificateAuthenticationSession : ApiSession
    {
    }
    public class ManagedCertificateSession : ApiSession
    {
    }
    public class ManagedCertificateSmsAuthNumberChangeSession : ApiSession
    {
    }
}
