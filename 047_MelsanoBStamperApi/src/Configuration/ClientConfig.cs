/*
 * Describes settings for a client: OIDC parameters, the subscription header name and two special
 * subscription ids, site and parent-integration options, label texts, linked portal services, the
 * explorer URL and the blockchain backend in use. ClientConfig is the root and nests the other
 * four classes. Every reference-typed property in this file is nullable, so any section may be
 * absent and consumers must check before use.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Melsano.BStamper.Api.Configuration
{
    public class ClientConfig
    {
        public ClientOidcConfig? Oidc { get; set; }
        public string? SubscriptionHeader { get; set; }
        /// <summary>
        /// Guid is a value type, so an unset SubscriptionRoot or SubscriptionNoFilter reads as
        /// Guid.Empty, never null.
        /// </summary>
        public Guid SubscriptionRoot { get; set; }
        public Guid SubscriptionNoFilter { get; set; }
        public bool EmailEnabled { get; set; }
        public string? SiteName { get; set; }
        public bool HasParentIntegration { get; set; }
        public string? ParentUrl { get; set; }
        public ClientLabelsConfig? Labels { get; set; }
        public List<PortalServiceModel>? Services { get; set; }
        public string? ExplorerUrl { get; set; }
        /// <summary>
        /// When this is not set, it takes the enum's zero value, which is Ethereum.
        /// </summary>
        public BlockchainType BlockchainType { get; set; }
    }

    public class ClientLabelsConfig
    {
        public string? Subscription { get; set; }
        public string? TheSubscription { get; set; }
        public string? Subscriptions { get; set; }
        public string? AllSubscriptions { get; set; }
    }

    /// <summary>
    /// Jwks can carry keys inline as JwkModel entries. Both boolean flags are false when omitted.
    /// </summary>
    public class ClientOidcConfig
    {
        public string? Authority { get; set; }
        public string? ClientId { get; set; }
        public string? ApiName { get; set; }
        public string? AudienceParamName { get; set; }
        public bool SkipIssuerCheck { get; set; }
        public bool StrictDiscoveryDocumentValidation { get; set; }
        public List<JwkModel>? Jwks { get; set; }
        public string? CpfScope { get; set; }
    }

    /// <summary>
    /// Mirrors JSON Web Key members. X5c is a list of strings, while every other member is a single
    /// string.
    /// </summary>
    public class JwkModel
    {
        public string? Kty { get; set; }
        public string? Use { get; set; }
        public string? Kid { get; set; }
        public string? X5t { get; set; }

        public string? N { get; set; }
        public string? E { get; set; }

        public IList<string>? X5c { get; set; }
    }

    /// <summary>
    /// Describes one linked portal service. Name, Url, PrivateUrl and LogoUrl are plain strings
    /// with no validation attributes.
    /// </summary>
    public class PortalServiceModel
    {
        public string? Name { get; set; }
        public string? Url { get; set; }
        public string? PrivateUrl { get; set; }
        public string? LogoUrl { get; set; }
    }
}
