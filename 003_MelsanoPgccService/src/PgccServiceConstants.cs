namespace Melsano.PgccService
{
    /// <summary>Provides some constants</summary>
    public static class PgccServiceConstants
    {
        /// <summary>Redacted value, to use when decrypted information is not available</summary>
        public const string Redacted = "[REDACTED]";

        /// <summary>Placeholder shown on error messages for fields not provided when the PGCC instance failed to read its configuration</summary>
        public const string NullField = "(null)";

        /// <summary>Offset to get log event IDs from PGCC operations (to avoid conflits with other event IDs)</summary>
        public const int EventIdOffset = 58000;

        /// <summary>HTTP client name prefix (to be used with the PGCC instance name)</summary>
        /// <example>"Melsano.PgccService:MyInstance"</example>
        public const string HttpClientNamePrefix = "Melsano.PgccService:";
    }
}
