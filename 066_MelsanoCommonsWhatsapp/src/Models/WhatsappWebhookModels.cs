/*
 * Deserialization targets for WhatsApp webhook callbacks: an account object holds entries, each
 * entry holds changes, and each change's value carries metadata, contacts, inbound messages,
 * delivery statuses and errors. Multi-word JSON names are mapped to snake_case through
 * JsonProperty attributes, while single-word properties rely on Newtonsoft's default name
 * matching, which ignores case. Several enums are read from their string names through
 * StringEnumConverter. The defaults for the object name, the change field, the messaging product
 * and the empty lists stand when the incoming JSON leaves those members out.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Commons.Whatsapp.Models
{
    public class WhatsAppWebhookModel
    {
        public string Object { get; set; } = "whatsapp_business_account";
        /// <summary>
        /// Not initialized, so it stays null when the payload has no entry array, and code walking
        /// the entries must check for that.
        /// </summary>
        public List<Entry> Entry { get; set; }

    }

    public class Entry
    {
        public string Id { get; set; }
        /// <summary>
        /// Starts empty, so a missing changes array gives an empty loop rather than null.
        /// </summary>
        public List<Change> Changes { get; set; } = new List<Change>();
    }

    public class Change
    {
        public string Field { get; set; } = "messages";
        public Value Value { get; set; }
    }

    /// <summary>
    /// The lists start empty, so a value that reports only statuses still has empty Contacts and
    /// Messages instead of null.
    /// </summary>
    public class Value
    {
        [JsonProperty("messaging_product")]
        public string MessagingProduct { get; set; } = "whatsapp";
        public Metadata Metadata { get; set; }
        public List<Contact> Contacts { get; set; } = new List<Contact>();
        public List<Message> Messages { get; set; } = new List<Message>();
        public List<MessageStatus> Statuses { get; set; } = new List<MessageStatus>();
        public List<WebhookErrors> Errors { get; set; } = new List<WebhookErrors>();
    }

    public class Contact
    {
        [JsonProperty("wa_id")]
        public string WaId { get; set; }
        [JsonProperty("user_id")]
        public string UserId { get; set; }
        public Profile Profile { get; set; }
    }

    public class Profile
    {
        public string Name { get; set; }
    }

    public class WebhookErrors
    {
        public int Code { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        [JsonProperty("error_data")]
        public List<WebhookErrorData> ErrorData { get; set; }
    }

    public class WebhookErrorData
    {
        public string Details { get; set; }
    }

    /// <summary>
    /// Each content kind has its own member, and Audio, Document, Image, Sticker and Video share
    /// the Media shape; members the payload omits stay null, so Type tells which one to read.
    /// </summary>
    public class Message
    {
        public Media Audio { get; set; }
        public Button Button { get; set; }
        public WebhookContext Context { get; set; }
        public Media Document { get; set; }
        /// <summary>
        /// Unlike the lists on Value, this one has no initializer and is null when absent.
        /// </summary>
        public List<WebhookErrors> Errors { get; set; }
        public string From { get; set; }
        public string Id { get; set; }
        public WebhookIdentity Identity { get; set; }
        public Media Image { get; set; }
        public Interactive Interactive { get; set; }
        public Order Order { get; set; }
        public Referral Referral { get; set; }
        public Media Sticker { get; set; }
        public System System { get; set; }
        public Text Text { get; set; }
        /// <summary>
        /// Kept as the raw string from the payload; no numeric conversion happens here.
        /// </summary>
        public string Timestamp { get; set; }
        /// <summary>
        /// Read from its string name; a name that MessageType does not define makes deserialization
        /// fail.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public MessageType Type { get; set; }
        public Media Video { get; set; }
    }

    public class WebhookContext
    {
        public bool Forwarded { get; set; }
        [JsonProperty("frequently_forwarded")]
        public bool FrequentlyForwarded { get; set; }
        public string From { get; set; }
        public string Id { get; set; }
        [JsonProperty("referred_product")]
        public ReferredProduct ReferredProduct { get; set; }
    }

    public class ReferredProduct
    {
        [JsonProperty("catalog_id")]
        public string CatalogId { get; set; }
        [JsonProperty("product_retailer_id")]
        public string RetailerId { get; set; }
    }

    public class WebhookIdentity
    {
        public string Acknowledged { get; set; }
        [JsonProperty("created_timestamp")]
        public string CreatedTimestamp { get; set; }
        public string Hash { get; set; }
    }

    /// <summary>
    /// Type here is not an enum but an object holding whichever reply came back, button or list.
    /// </summary>
    public class Interactive
    {
        public InteractiveType Type { get; set; }

    }

    public class InteractiveType
    {
        [JsonProperty("button_reply")]
        public InteractiveReply ButtonReply { get; set; }
        /// <summary>
        /// Maps the list_reply object; both reply kinds share the id, title and description shape.
        /// </summary>
        [JsonProperty("list_reply")]
        public InteractiveReply InteractiveReply { get; set; }
    }

    public class InteractiveReply
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class Order
    {
        [JsonProperty("catalog_id")]
        public string CatalogId { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Quantity and price on each product are kept as strings, so any arithmetic needs parsing
        /// first.
        /// </summary>
        [JsonProperty("product_items")]
        public List<OrderProduct> Products { get; set; }
    }

    public class OrderProduct
    {
        [JsonProperty("product_retailer_id")]
        public string ProductRetailerId { get; set; }
        public string Quantity { get; set; }
        [JsonProperty("item_price")]
        public string ItemPrice { get; set; }
        public string Currency { get; set; }

    }

    public class Referral
    {
        public string SourceUrl { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public ReferralType SourceType { get; set; }
        [JsonProperty("source_id")]
        public string SourceId { get; set; }
        public string Headline { get; set; }
        public string Body { get; set; }
        [JsonProperty("media_type")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ReferralMediaType MediaType { get; set; }
        [JsonProperty("image_url")]
        public string ImageUrl { get; set; }
        [JsonProperty("video_url")]
        public string VideoUrl { get; set; }
        [JsonProperty("thumbnail_url")]
        public string ThumbnailUrl { get; set; }
        [JsonProperty("ctwa_clid")]
        public string ClickId { get; set; }
    }

    /// <summary>
    /// System notice fields: NewWaId and WaId map to snake_case names, and Type is read from its
    /// string name.
    /// </summary>
    public class System
    {
        public string Body { get; set; }
        public string Identity { get; set; }
        [JsonProperty("new_wa_id")]
        public string NewWaId { get; set; }
        [JsonProperty("wa_id")]
        public string WaId { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public SystemType Type { get; set; }
        public string Customer { get; set; }
    }
}
