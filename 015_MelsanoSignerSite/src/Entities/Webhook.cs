/*
 * Stores a subscription's webhook settings: target URL, authentication, pause and suspension
 * state, subscribed event types, unavailability alerts and creation and deletion dates. Enum, list
 * and DateTimeOffset properties are not mapped to columns. Each has a companion code, value or Utc
 * property that converts on every get and set. Lists are stored as strings joined by a separator,
 * and dates as UTC DateTime read back with a zero offset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{
    public class Webhook
    {
        public const int MaxUrlLength = 2048;
        public const int MaxTokenLength = 4000;
        public const int MaxSuspensionNotificationEmailsLength = 2600;
        /// <summary>
        /// Room for ten event type names of up to 40 characters each, 400 characters in all.
        /// </summary>
        public const int MaxEventTypesLength = 10 * 40;

        /// <summary>
        /// A separator appearing inside an address would split it into fragments when the column is
        /// read back.
        /// </summary>
        private const char EmailSeparator = ';'; // must not be allowed in an email address
        private const char EventTypeSeparator = ',';

        public Guid Id { get; set; }

        public Guid SubscriptionId { get; set; }
        public Subscription Subscription { get; set; }

        [Required, MaxLength(MaxUrlLength)]
        public string Url { get; set; }

        [NotMapped]
        public WebhookAuthenticationTypes AuthType { get; set; }
        [Required, MaxLength(3)]
        public string AuthTypeCode 
        { 
            get => EnumEncoding.GetCode(AuthType);
            set => AuthType = EnumEncoding.GetValue<WebhookAuthenticationTypes>(value);
        }

        [MaxLength(MaxTokenLength)]
        public string Token { get; set; }

        public bool IsPaused { get; set; }

        public int? MaxFailuresPerHour { get; set; }

        [MaxLength(MaxSuspensionNotificationEmailsLength)]
        public string SuspensionNotificationEmailsValue
        {
            get => SuspensionNotificationEmails.Count != 0
                ? string.Join(EmailSeparator, SuspensionNotificationEmails)
                : null;
            
            set => SuspensionNotificationEmails = string.IsNullOrEmpty(value)
                ? []
                : [..value.Split(EmailSeparator)];
        }
        
        [NotMapped]
        public DateTimeOffset? SuspensionClearedAt { get; set; }

        public DateTime? SuspensionClearedAtUtc
        {
            get => SuspensionClearedAt?.UtcDateTime;
            // The stored value is taken as UTC with zero offset; the getter converts any offset
            // back to UTC.
            set => SuspensionClearedAt = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }
        
        [NotMapped]
        public DateTimeOffset? SuspensionNotifiedAt { get; set; }
        public DateTime? SuspensionNotifiedAtUtc
        {
            get => SuspensionNotifiedAt?.UtcDateTime;
            set => SuspensionNotifiedAt = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        [MaxLength(MaxEventTypesLength)]
        public string EventTypesValue
        {
            // Event types are stored by enum name, not by encoded code.
            get => EventTypes.Count != 0
                ? string.Join(EventTypeSeparator, EventTypes)
                : null;
            
            // Enum.Parse throws on a name that matches no WebhookTypes member.
            set => EventTypes = string.IsNullOrEmpty(value)
                ? []
                : value.Split(EventTypeSeparator).Select(Enum.Parse<WebhookTypes>).ToList();
        }

        [NotMapped]
        public List<WebhookTypes> EventTypes { get; set; } = [];

        public bool UnavailabilityAlertsEnabled { get; set; }

        [NotMapped]
        public DateTimeOffset? UnavailableSince { get; set; }
        public DateTime? UnavailableSinceUtc
        {
            get => UnavailableSince?.UtcDateTime;
            set => UnavailableSince = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        [NotMapped]
        public WebhookUnavailabilityAlertLevel UnavailabilityAlertLevel { get; set; }
        [Required, MaxLength(3)]
        public string UnavailabilityAlertLevelCode
        {
            // The encoded code must fit the 3-character column.
            get => EnumEncoding.GetCode(UnavailabilityAlertLevel);
            set => UnavailabilityAlertLevel = EnumEncoding.GetValue<WebhookUnavailabilityAlertLevel>(value);
        }
        
        public bool UsesLegacyTimeout { get; set; }

        [NotMapped]
        public DateTimeOffset CreationDate { get; set; }

        /// <summary>
        /// UTC Date Time
        /// </summary>
        public DateTime CreationDateUtc
        {
            get => CreationDate.UtcDateTime;
            // The stored value is read back as UTC.
            set => CreationDate = new System.DateTimeOffset(value, TimeSpan.Zero);
        }

        public bool IsDeleted { get; set; }

        [NotMapped]
        public DateTimeOffset? DeletionDate { get; set; }

        /// <summary>
        /// UTC Date Time
        /// </summary>
        public DateTime? DeletionDateUtc 
        {
            get => DeletionDate?.UtcDateTime;
            set => DeletionDate = value.HasValue ? new DateTimeOffset(value.Value, TimeSpan.Zero) : null;
        }

        /// <summary>
        /// Backing list for SuspensionNotificationEmailsValue; entries are kept as given, with no
        /// trimming or validation.
        /// </summary>
        [NotMapped]
        public List<string> SuspensionNotificationEmails { get; set; } = [];
    }
}
