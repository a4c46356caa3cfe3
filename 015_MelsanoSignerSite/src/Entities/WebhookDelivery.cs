/*
 * Records a single delivery attempt of a webhook event: target URL, event type, status, origin,
 * HTTP result, duration, error and the delivery it was resent from. The payload and response body
 * are not mapped; only their blob names and a truncation flag are columns, so the bodies are
 * written to and read from storage under those names. Status and origin are persisted as encoded
 * codes, while the event type is stored by name.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities
{
    /// <summary>
    /// Stores information about a delivery attempt of a webook event
    /// </summary>
    public class WebhookDelivery
    {
        /// <summary>
        /// Column size limits for the string fields below.
        /// </summary>
        public const int MaxUrlLength = 2048;
        public const int MaxResponseBodyLength = 8192;
        public const int MaxErrorMessageLength = 500;
        public const int MaxEventArgsLength = 500;
        public const int MaxBlobNameLength = 100;

        public Guid Id { get; set; }

        public Guid? SubscriptionId { get; set; }
        public Subscription Subscription { get; set; }

        /// <summary>
        /// Optional, while WebhookUrl stores the target URL on this row itself.
        /// </summary>
        public Guid? WebhookId { get; set; }

        [Required, MaxLength(MaxUrlLength)]
        public string WebhookUrl { get; set; }

        [NotMapped]
        public WebhookTypes EventType { get; set; }
        /// <summary>
        /// Stored by enum name, up to 40 characters, unlike the encoded status and origin;
        /// Enum.Parse throws on an unknown name.
        /// </summary>
        [Required, MaxLength(40)]
        public string EventTypeCode
        { 
            get => EventType.ToString();
            set => EventType = Enum.Parse<WebhookTypes>(value);
        }

        public Guid? DocumentId { get; set; }
        
        [NotMapped]
        public WebhookDeliveryStatus Status { get; set; }
        [Required, MaxLength(3)]
        public string StatusCode 
        { 
            get => EnumEncoding.GetCode(Status);
            set => Status = EnumEncoding.GetValue<WebhookDeliveryStatus>(value);
        }
        
        [NotMapped]
        public WebhookDeliveryOrigins Origin { get; set; }
        [Required, MaxLength(3)]
        public string OriginCode 
        { 
            get => EnumEncoding.GetCode(Origin);
            set => Origin = EnumEncoding.GetValue<WebhookDeliveryOrigins>(value);
        }
        
        public int? HttpStatusCode { get; set; }
        
        /// <summary>
        /// Elapsed time of the attempt, in milliseconds.
        /// </summary>
        public int DurationMilliseconds { get; set; }
        
        /// <summary>
        /// Not a column; the body belongs under PayloadBlobName.
        /// </summary>
        [NotMapped]
        public string Payload { get; set; }
        
        [NotMapped]
        public string ResponseBody { get; set; }
        
        [MaxLength(MaxErrorMessageLength)]
        public string ErrorMessage { get; set; }
        
        /// <summary>
        /// Set when this attempt is a resend; points to the earlier delivery's Id.
        /// </summary>
        public Guid? ResentFromId { get; set; }
        
        /// <summary>
        /// Identifies the event, separate from this attempt's Id, so several attempts can share it.
        /// </summary>
        public Guid EventId { get; set; }
        
        [NotMapped]
        public DateTimeOffset EventDate { get; set; }

        /// <summary>
        /// UTC Date Time
        /// </summary>
        public DateTime EventDateUtc 
        {
            get => EventDate.UtcDateTime;
            set => EventDate = new System.DateTimeOffset(value, TimeSpan.Zero);
        }
        
        [MaxLength(MaxEventArgsLength)]
        public string EventArgs { get; set; }
        
        [MaxLength(MaxBlobNameLength)]
        public string PayloadBlobName { get; set; }
        
        [MaxLength(MaxBlobNameLength)]
        public string ResponseBlobName { get; set; }
        
        /// <summary>
        /// Set when the stored response body was cut short.
        /// </summary>
        public bool IsResponseTruncated { get; set; }

        [NotMapped]
        public DateTimeOffset Date { get; set; }

        /// <summary>
        /// UTC Date Time
        /// </summary>
        public DateTime DateUtc 
        {
            // The stored value is read back as UTC with zero offset.
            get => Date.UtcDateTime;
            set => Date = new System.DateTimeOffset(value, TimeSpan.Zero);
        }
    }
}
