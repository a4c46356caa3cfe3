/*
 * An invitation sent to an email address and redeemed with ClaimCode. It is created by an agent
 * and may be tied to a subscription. The access it grants is held as an InviteAuthorizationData
 * object, which is not mapped and is persisted as JSON through AccessJson.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Invites;
using Newtonsoft.Json;

namespace Melsano.Spa.Engine.Entities
{
    public class Invite<TSubscription, TAgent, TSubscriptionAccess,
        TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
        where TSubscription : EngineSubscription, ISubscription
        where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
        where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    {
        [Key]
        public Guid Id { get; set; }

        public Guid? SubscriptionId { get; set; }

        public TSubscription Subscription { get; set; }

        public Guid AgentId { get; set; }

        public TAgent Agent { get; set; }

        [NotMapped]
        public SubscriptionSpecifier SubscriptionSpecifier => SubscriptionSpecifier.FromDbSubscriptionId(SubscriptionId);

        [Required]
        [MaxLength(50)]
        public string ClaimCode { get; set; }

        [Required]
        [MaxLength(200)]
        public string EmailAddress { get; set; }

        [NotMapped]
        public InviteAuthorizationData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> InviteAuthorizationData { get; set; }

        /// <summary>
        /// The InviteAuthorizationData object serialized as a string.
        /// </summary>
        public string AccessJson
        {
            // Serialized compactly with Json.NET on each read. A null object maps to a null column
            // and back, and each assignment replaces InviteAuthorizationData with a newly
            // deserialized object.
            get => InviteAuthorizationData is null
                ? null
                : JsonConvert.SerializeObject(InviteAuthorizationData, Formatting.None);
            set => InviteAuthorizationData = value is null
                ? null
                : JsonConvert.DeserializeObject<InviteAuthorizationData
                    <TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>>(value);
        }
    }
}
