/*
 * Reminder attached to one FlowAction that counts down RemainingNotifications and keeps the next
 * notification time in a UTC column behind a DateTimeOffset.
 */
using System;
using Melsano.Signer.Site.Classes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Site.Entities.Contracts;

namespace Melsano.Signer.Site.Entities {
    public class Reminder {
        public Guid Id { get; set; }

        public int RemainingNotifications { get; set; }
        public int? NotificationPeriodInDays { get; set; }

        /// <summary>
        /// A count of zero or below reads as concluded, so a count that overshoots into negatives
        /// still ends the reminder.
        /// </summary>
        [NotMapped] public bool HasConcluded => RemainingNotifications <= 0;

        public Guid FlowActionId { get; set; }
        public FlowAction FlowAction { get; set; } = null!;

        [NotMapped] public DateTimeOffset NextNotificationDate { get; set; }

        public DateTime NextNotificationUtc {
            get => NextNotificationDate.UtcDateTime;
            // The column value is wrapped at offset zero, meaning it is treated as UTC.
            set => NextNotificationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }

        [NotMapped] public DateTimeOffset CreationDate { get; set; }

        public DateTime CreationDateUtc {
            get => CreationDate.UtcDateTime;
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
        }
    }
}
