/*
 * Entity logging one file validation attempt for a subscription, with time, duration, success
 * flag, status code and length-capped response and exception text. Code works with DateTimeOffset
 * and TimeSpan, while persistence goes through UTC DateTime and integer millisecond properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;

namespace Melsano.TelreTo.Site.Entities
{
    public class FileValidationEvent
    {
        /// <summary>
        /// Referenced by the MaxLength attributes on Response and Exception.
        /// </summary>
        public const int ResponseMaxLength = 500;
        public const int ExceptionMaxLength = 500;

        [Key]
        public Guid Id { get; set; }
        public Guid SubscriptionId { get; set; }
        public Subscription Subscription { get; set; } = default!;
        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier => new SubscriptionSpecifier(SubscriptionId);
        [NotMapped]
        public DateTimeOffset Date { get; set; }
        public DateTime DateUtc
        {
            get { return Date.UtcDateTime; }
            set { Date = new DateTimeOffset(value, TimeSpan.Zero); }
        }
        [NotMapped]
        public TimeSpan Duration { get; set; }
        public int DurationMs
        {
            // The cast drops fractions, so a 2.9 ms duration is stored as 2.
            get { return (int)Duration.TotalMilliseconds; }
            set { Duration = TimeSpan.FromMilliseconds(value); }
        }
        public bool Success { get; set; }
        public int ResponseStatusCode { get; set; }
        [MaxLength(ResponseMaxLength)]
        public string? Response { get; set; }
        [MaxLength(ExceptionMaxLength)]
        public string? Exception { get; set; }
    }
}
