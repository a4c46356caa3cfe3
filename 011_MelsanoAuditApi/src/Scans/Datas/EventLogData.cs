using System;

namespace Melsano.Audit.Api.Scans.Datas
{
    /// <summary>
    /// The field names differ from the log properties named in each summary, so map them by those
    /// notes. MaximumSize is unsigned and non-nullable, so an unreported size reads as 0.
    /// </summary>
    public class EventLogData
    {
        /// <summary>
        /// aka log.Log
        /// </summary>
        public string? LogName { get; set; }
        /// <summary>
        /// aka log.LastAccessTime
        /// The date and time when the log file was last accessed.
        /// </summary>
        public DateTime? AccessedAt { get; set; }
        /// <summary>
        /// aka log.MaximumSizeInBytes
        /// The maximum size, in bytes, that the event log can grow.
        /// </summary>
        public ulong MaximumSize { get; set; }
        /// <summary>
        /// aka log.OverflowAction
        /// The action that Windows performs if the maximum log size is attained.
        /// </summary>
        public string? Retention { get; set; }
        /// <summary>
        /// aka log.Enabled
        /// Gets or sets a value indicating whether event logs are enabled.
        /// </summary>
        public bool LogsActive { get; set; }
    }
}
