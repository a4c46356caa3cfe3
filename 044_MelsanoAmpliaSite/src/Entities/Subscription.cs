using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Amplia.Site.Classes;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Melsano.Amplia.Site.Entities
{
    /// <summary>
    /// Subscription entity; list-valued settings are kept as JSON text columns, with an unmapped
    /// list property as the working copy and a Json property as the stored form.
    /// </summary>
    public class Subscription
        : Melsano.Spa.Engine.Entities.EngineSubscription, Melsano.Spa.Engine.Entities.ISubscription
    {
        private string name;

        /// <summary>
        /// The subscription name for display purposes
        /// </summary>
        [MaxLength(300)]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                // NormalizedName is only set through this setter, so it always tracks Name; a null
                // name gives a null normalized name.
                NormalizedName = value?.DbNormalize();
            }
        }

        /// <summary>
        /// The subscription name normalized for database optimization.
        /// </summary>
        [MaxLength(300)]
        public string NormalizedName { get; private set; }

        /// <summary>
        /// Alternative name that can be used in API calls instead of the subscription Id.
        /// </summary>
        [MaxLength(300)]
        public string Alias { get; set; }

        /// <summary>
        /// (Not mapped) a set of domain names that accounts associated with this subscription are allowed to see in API responses.
        /// The string * is a wildcard.
        /// </summary>
        [NotMapped]
        public List<string> AccessDomains { get; set; }

        /// <summary>
        /// <see cref="AccessDomains"/> serialized as JSON text
        /// </summary>
        public string AccessDomainsJson
        {
            // Null round-trips as null, but an empty list is stored as "[]" and read back as an
            // empty list, not null.
            get { return AccessDomains != null ? JsonConvert.SerializeObject(AccessDomains) : null; }
            // Unlike the blob-service columns below, an empty string is not treated as null here
            // and is handed to the deserializer.
            set { AccessDomains = value != null ? JsonConvert.DeserializeObject<List<string>>(value) : null; }
        }

        /// <summary>
        /// (Not mapped) the OCSP domain to use in issued certificates
        /// </summary>
        [NotMapped]
        public List<string> OcspDomains { get; set; }

        /// <summary>
        /// <see cref="OcspDomains"/> serialized as JSON text
        /// </summary>
        public string OcspDomainsJson
        {
            get { return OcspDomains != null ? JsonConvert.SerializeObject(OcspDomains) : null; }
            set { OcspDomains = value != null ? JsonConvert.DeserializeObject<List<string>>(value) : null; }
        }

        /// <summary>
        /// (Not mapped) CRL propagation services for this subscription
        /// </summary>
        [NotMapped]
        public List<string> CrlPropagationBlobServices { get; set; }

        /// <summary>
        /// <see cref="CrlPropagationBlobServices"/> serialized as JSON text
        /// </summary>
        public string CrlPropagationBlobServicesJson
        {
            get { return CrlPropagationBlobServices != null ? JsonConvert.SerializeObject(CrlPropagationBlobServices) : null; }
            // Both null and empty text read back as a null list.
            set { CrlPropagationBlobServices = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<List<string>>(value) : null; }
        }

        /// <summary>
        /// (Not mapped) CA certificate propagation services for this subscription
        /// </summary>
        [NotMapped]
        public List<string> CACertPropagationBlobServices { get; set; }

        /// <summary>
        /// <see cref="CACertPropagationBlobServices"/> serialized as JSON text
        /// </summary>
        public string CACertPropagationBlobServicesJson
        {
            get { return CACertPropagationBlobServices != null ? JsonConvert.SerializeObject(CACertPropagationBlobServices) : null; }
            set { CACertPropagationBlobServices = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<List<string>>(value) : null; }
        }

        /// <summary>
        /// The id of the User who owns this subscription
        /// (for personal subscription only)
        /// </summary>
        public Guid? OwnerId { get; set; }

        /// <summary>
        /// The User who owns this subscription
        /// (for personal subscription only)
        /// </summary>
        public User Owner { get; set; }

        /// <summary>
        /// A subscription counts as personal exactly when an owner id is set, even if Owner itself
        /// is not loaded.
        /// </summary>
        [NotMapped]
        public bool IsPersonal => OwnerId.HasValue;

        /// <summary>
        /// <inheritdoc path="/summary" cref="Melsano.Spa.Engine.Entities.ISubscription.Name"/>
        /// </summary>
        string Melsano.Spa.Engine.Entities.ISubscription.Name
        {
            // For personal subscriptions this reads Owner.Name, so Owner must be loaded whenever
            // OwnerId has a value or this throws.
            get { return IsPersonal ? "(" + Owner.Name + "'s personal subscription)" : Name; }
        }

        /// <summary>
        /// Whether orders whose secret has expired are left out of the pending-orders lists
        /// </summary>
        public bool ExcludeExpiredOrders { get; set; }

        /// <summary>
        /// Whether the webhook feature is enabled for this subscription
        /// </summary>
        [NotMapped]
        public bool IsWebhookEnabled
        {
            // With no settings stored, webhooks count as disabled.
            get { return WebhookSettings?.Enabled ?? false; }
        }

        /// <summary>
        /// (Internal) Webhook settings for this subscription
        /// </summary>
        [NotMapped]
        public WebhookSettings WebhookSettings { get; set; }

        /// <summary>
        /// <see cref="WebhookSettings"/> serialized as JSON text
        /// </summary>
        public string WebhookSettingsJson
        {
            get { return WebhookSettings != null ? JsonConvert.SerializeObject(WebhookSettings) : null; }
            // Empty or null text gives null settings, which IsWebhookEnabled reads as disabled.
            set { WebhookSettings = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<WebhookSettings>(value) : null; }
        }
    }
}
