/*
 * Models a message status update: delivery status, recipient, optional conversation and pricing
 * details, and any errors. Conversation, ConversationOrigin and Pricing nest inside MessageStatus.
 * Each enum here goes through StringEnumConverter, so it is read and written as its name rather
 * than as a number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Commons.Whatsapp.Models
{
    public class MessageStatus
    {
        [JsonProperty("biz_opaque_callback_data")]
        public string BizOpaqueCallbackData { get; set; }

        public Conversation Conversation { get; set; }

        public List<WebhookErrors> Errors { get; set; }

        public string Id { get; set; }

        public Pricing Pricing { get; set; }

        [JsonProperty("recipient_id")]
        public string RecipientId { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        public StatusCode Status { get; set; }

        public string Timestamp { get; set; }
    }

    public class Conversation
    {
        public string Id { get; set; }

        public ConversationOrigin Origin { get; set; }

        /// <summary>
        /// The expiration_timestamp key maps here and, like Timestamp, stays a raw string rather
        /// than a date.
        /// </summary>
        [JsonProperty("expiration_timestamp")]
        public string Expiration { get; set; }
    }

    public class ConversationOrigin
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public ConversationType Type { get; set; }
    }

    public class Pricing
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public PrincingCategory Category { get; set; }

        /// <summary>
        /// Defaults to "CBP" whenever the payload sets no value for this property.
        /// </summary>
        public string PricingModel { get; set; } = "CBP";
    }
}
