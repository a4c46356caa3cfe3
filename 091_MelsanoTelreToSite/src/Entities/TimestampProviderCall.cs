using Melsano.Pki.Asn1;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Net;

namespace Melsano.TelreTo.Site.Entities
{
    /// <summary>
    /// Represents a call made to a <see cref="TimestampProvider"/>
    /// </summary>
    public class TimestampProviderCall
    {
        /// <summary>
        /// These limits are shared with the MaxLength attributes below, so a caller can truncate
        /// text to fit before saving.
        /// </summary>
        public const int ExceptionMaxLength = 1024;
        public const int TspStatusStringMaxLength = 1024;

        /// <summary>
        /// Formats the call ID using requestId and index
        /// </summary>
        /// <param name="requestId">ID identifying the timestamp request, formatted </param>
        /// <param name="callIndex">Index of this timestamp call</param>
        public static string FormatId(Guid requestId, byte callIndex)
        {
            // Guid's default "D" format contains hyphens but no dots, so the dot separator can be
            // split out unambiguously. For example, index 3 gives "{guid}.3".
            return $"{requestId}.{callIndex}";
        }

        /// <summary>
        /// This reverses FormatId. A null id throws instead of returning false. The id must have
        /// exactly two dot-separated parts, the second a number from 0 to 255. The outputs are
        /// reset first so they hold defaults whenever parsing fails.
        /// </summary>
        public static bool TryParseId(string id, out Guid requestId, out byte callIndex)
        {
            var parts = (id ?? throw new ArgumentNullException(nameof(id))).Split('.');
            requestId = default;
            callIndex = default;
            return parts.Length == 2 &&
                Guid.TryParse(parts[0], out requestId) &&
                byte.TryParse(parts[1], out callIndex);
        }

        /// <summary>
        /// Version 7 UUIDs joined with a dot in the request/call relation (I.e.: {request.ID}.{call.Index})
        /// </summary>
        [NotMapped]
        public string Id => FormatId(RequestId, Index);

        /// <summary>
        /// Version 7 UUID which identifies the request that this call is part of
        /// </summary>
        public Guid RequestId { get; set; }

        /// <summary>
        /// Request that includes this call
        /// </summary>
        public TimestampRequest Request { get; set; }

        /// <summary>
        /// In a request, calls to different providers are sorted in an arbitrary order, and this index represents that order for this call.
        /// The order does not reflect the effective order that the calls were made. 
        /// </summary>
        public byte Index { get; set; }

        /// <summary>
        /// Timestamp provider used in this call
        /// </summary>
        public Guid ProviderId { get; set; }

        /// <summary>
        /// Timestamp provider used in this call
        /// </summary>
        public TimestampProvider Provider { get; set; }

        /// <summary>
        /// Date and time of the call
        /// </summary>
        [NotMapped]
        public DateTimeOffset Date { get; set; }
        /// <summary>
        /// Date and time of the call
        /// </summary>
        public DateTime DateUtc
        {
            get
            {
                return Date.UtcDateTime;
            }
            set
            {
                // The value is taken as UTC regardless of its Kind.
                Date = new DateTimeOffset(value, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// Duration of the call
        /// </summary>
        [NotMapped]
        public TimeSpan Duration { get; set; }
        /// <summary>
        /// Duration of the call in milliseconds
        /// </summary>
        public int DurationMS
        {
            get
            {
                // The cast truncates fractional milliseconds, so 1.9 ms is stored as 1. A duration
                // longer than about 24.8 days overflows int.
                return (int)Duration.TotalMilliseconds;
            }
            set
            {
                Duration = TimeSpan.FromMilliseconds(value);
            }
        }

        /// <summary>
        /// Wether the call succeeded
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Response to the HTTP request
        /// </summary>
        public HttpStatusCode? HttpStatusCode { get; set; }

        /// <summary>
        /// Value of the PKIStatus field of the response received by the provider
        /// </summary>
        public Rfc3161StatusCodes? TspStatusCode { get; set; }

        /// <summary>
        /// Value of the FailInfo field of the response received by the provider
        /// </summary>
        public Rfc3161FailureInfos? TspFailure { get; set; }

        /// <summary>
        /// Human-friendly status string included in the response
        /// </summary>
        [MaxLength(TspStatusStringMaxLength)]
        public string TspStatusString { get; set; }

        /// <summary>
        /// The exception that happened, when there was one
        /// </summary>
        [MaxLength(ExceptionMaxLength)]
        public string Exception { get; set; }

        /// <summary>
        /// Indicates that the raw timestamp is stored and can be downloaded
        /// </summary>
        public bool RawResponseStored { get; set; }
    }
}
