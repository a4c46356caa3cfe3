using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Net.Http;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Jobs;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace Melsano.Amplia.Site.Entities
{
    /// <summary>
    /// Webhook event record; one row is kept across retries, with attempt results overwriting the
    /// Last fields.
    /// </summary>
    public class WebhookNotification
    {
        /// <summary>
        /// an ID that is re-used across delivery retry attempts
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public Guid Id { get; set; }

        /// <summary>
        /// The subscription triggering this webhook notification
        /// </summary>
        public Guid SubscriptionId { get; set; }

        /// <summary>
        /// The subscription triggering this webhook notification
        /// </summary>
        public Subscription Subscription { get; set; }

        /// <summary>
        /// Not mapped
        /// </summary>
        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier { get => new SubscriptionSpecifier(SubscriptionId); }

        /// <summary>
        /// Type of event triggering this webhook notification
        /// </summary>
        [NotMapped]
        public WebhookEventTypes Type { get; set; }

        /// <summary>
        /// Type of event triggering this webhook notification, as an encoded string
        /// </summary>
        [Required]
        [MaxLength(8)]
        public string TypeCode
        {
            // Stored as a code of at most 8 characters and decoded back on load.
            get { return EnumEncoding.GetCode(Type); }
            set { Type = EnumEncoding.GetValue<WebhookEventTypes>(value); }
        }

        /// <summary>
        /// Type of entity;
        /// </summary>
        [NotMapped]
        public EntityTypes EntityType { get; set; }

        /// <summary>
        /// Type of entity, as an encoded string
        /// </summary>
        [Required]
        [MaxLength(3)]
        public string EntityTypeCode
        {
            // Entity type codes must fit in 3 characters.
            get { return EnumEncoding.GetCode(EntityType); }
            set { EntityType = EnumEncoding.GetValue<EntityTypes>(value); }
        }

        /// <summary>
        /// ID of the entity;
        /// </summary>
        public Guid EntityId { get; set; }

        /// <summary>
        /// Point in time in which the event is considered to have occurred.
        /// </summary>
        [NotMapped]
        public DateTimeOffset DateEmitted { get; set; }

        /// <summary>
        /// <inheritdoc cref="DateEmitted" path="/summary"/>, represented as time at UTC.
        /// </summary>
        public DateTime DateEmittedUtc { get => DateEmitted.UtcDateTime; set => DateEmitted = new DateTimeOffset(value, TimeSpan.Zero); }

        /// <summary>
        /// Whether the POST was successfully delivered to <see cref="WebhookSettings.NotificationUrl"/>
        /// </summary>
        public bool Notified { get; set; }

        /// <summary>
        /// Point in time in which Amplia last tried to deliver the webhook
        /// </summary>
        [NotMapped]
        public DateTimeOffset? DateLastAttempt { get; set; }

        /// <summary>
        /// Obsolete: Use <see cref="DateLastAttempt"/> instead
        /// </summary>
        [Obsolete("Use DateLastAttempt instead")]
        public DateTime DateLastAttemptUtc { get => DateLastAttempt?.UtcDateTime ?? default(DateTime); set => DateLastAttempt = value == default(DateTime) ? null : new DateTimeOffset(value, TimeSpan.Zero); }

        /// <summary>
        /// Status code of the response from <see cref="WebhookSettings.NotificationUrl"/> in last delivery attempt
        /// </summary>
        [NotMapped]
        public int? LastResponseStatusCodeOrNull { get; set; }

        /// <summary>
        /// Status code of the response from <see cref="WebhookSettings.NotificationUrl"/> in last delivery attempt
        /// A database friendly version of <see cref="LastResponseStatusCodeOrNull"/> which maps null to 0.
        /// </summary>
        [Obsolete("Use LastResponseStatusCodeOrNull instead")]
        public int LastResponseStatusCode { get => LastResponseStatusCodeOrNull ?? 0; set => LastResponseStatusCodeOrNull = value > 0 ? value : null; }

        /// <summary>
        /// Response time of in last delivery attempt
        /// </summary>
        [NotMapped]
        public TimeSpan? LastResponseTime { get; set; }

        /// <summary>
        /// <inheritdoc cref="LastResponseTime" path="/summary" />, in miliseconds
        /// </summary>
        public int LastResponseTimeMilliseconds { get => LastResponseTime.HasValue ? (int)LastResponseTime.Value.TotalMilliseconds : 0; set => LastResponseTime = value != 0 ? TimeSpan.FromMilliseconds(value) : null; }

        /// <summary>
        /// ID of a <see cref="Transactor.Get(Guid, SubscriptionSpecifier)">stored blob</see> containing the response sent by the remote website in response
        /// to the last delivery attempt, whether it was a success or not.
        /// </summary>
        [NotMapped]
        public Guid? LastErrorResponseBlobIdOrNull { get; set; }


        /// <summary>
        /// (Alternative database version of <see cref="LastErrorResponseBlobIdOrNull"/>,
        /// as that property is not mapped)
        /// </summary>
        [Obsolete("Use LastErrorResponseBlobIdOrNull instead")]
        public Guid LastErrorResponseBlobId { get => LastErrorResponseBlobIdOrNull ?? Guid.Empty; set => LastErrorResponseBlobIdOrNull = value != Guid.Empty ? value : null; }

        /// <summary>
        /// Total number of attempts to deliver this event 
        /// </summary>
        public int Attempts { get; set; }

        /// <summary>
        /// Enqueues the webhook notification for delivery
        /// </summary>
        /// <param name="jobScheduler"></param>
        public void Enqueue(IJobScheduler jobScheduler)
        {
            // Only the id goes into the job, so the row has to be saved before the job runs.
            SendWebhookNotificationJob.Enqueue(jobScheduler, Id);
        }
    }
}
