/*
 * Tracks repeated notifications for one flow action. It holds a countdown of remaining sends, an
 * optional period in days and the next due date, stored as UTC DateTime columns behind NotMapped
 * offset dates.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities
{
    public class Reminder
    {
        public Guid Id { set; get; }

        public int RemainingNotifications { get; set; }

        /// <summary>
        /// In days.
        /// </summary>
        public int? NotificationPeriodInDays { get; set; }

        [NotMapped]
        public bool HasConcluded
        {
            // Zero or any negative count counts as concluded: 1 gives false, while 0 or -1 gives
            // true.
            get => RemainingNotifications <= 0;
        }

        // FK
        public Guid FlowActionId { get; set; }
        public FlowAction FlowAction { get; set; }

        [NotMapped]
        public DateTimeOffset NextNotificationDate { get; set; }
        /// <summary>
        /// Persisted column for NextNotificationDate, read and written as UTC.
        /// </summary>
        public DateTime NextNotificationUtc
        {
            set => NextNotificationDate = new DateTimeOffset(value, TimeSpan.Zero);
            get => NextNotificationDate.UtcDateTime;
        }

        [NotMapped]
        public DateTimeOffset CreationDate { set; get; }
        /// <summary>
        /// Get or sets a date/time value in UTC.
        /// </summary>
        public DateTime CreationDateUtc
        {
            set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
            get => CreationDate.UtcDateTime;
        }
    }
}
