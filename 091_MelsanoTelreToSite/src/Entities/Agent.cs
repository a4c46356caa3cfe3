/*
 * Adds a default document metadata set to the shared agent base. It is held in memory as a
 * NameValueCollection and mirrored by a JSON string property that maps names to lists of values.
 * The collection is marked NotMapped while the JSON string is not.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.Spa.Engine.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.TelreTo.Site.Entities
{
    public abstract class Agent : Agent<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>
    {
        public string DefaultDocumentMetadataJson
        {
            // A null collection serializes as an empty JSON object rather than null.
            get => JsonConvert.SerializeObject(DefaultDocumentMetadata?.ToDictionary() ?? new Dictionary<string, List<string>>());
            // Null or empty input gives an empty collection instead of null.
            set => DefaultDocumentMetadata = !string.IsNullOrEmpty(value) ? JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(value).ToNameValueCollection() : new NameValueCollection();
        }

        /// <summary>
        /// Default metadata items to be applied on every document processed with this agent
        /// </summary>
        [NotMapped]
        public NameValueCollection DefaultDocumentMetadata { get; set; } = new();
    }
}
