using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Classes;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using PhoneNumbers;

namespace Melsano.Amplia.Site.Entities
{
    /// <summary>
    /// User agent, implementing the engine user and agent interfaces over this site's subscription,
    /// access and role types.
    /// </summary>
    public class User
        : Melsano.Amplia.Site.Entities.Agent,
        Melsano.Spa.Engine.Entities.IUser<
            Melsano.Amplia.Site.Entities.Subscription,
            Melsano.Amplia.Site.Entities.SubscriptionAccess,
            Melsano.Amplia.Api.EntityTypes,
            Melsano.Amplia.Api.Roles,
            Melsano.Amplia.Api.RootRoles>,
        Melsano.Spa.Engine.Entities.IAgent<
            Melsano.Amplia.Site.Entities.Subscription,
            Melsano.Amplia.Site.Entities.SubscriptionAccess,
            Melsano.Amplia.Api.EntityTypes,
            Melsano.Amplia.Api.Roles,
            Melsano.Amplia.Api.RootRoles>
    {
        private string emailAddress;

        public override AgentTypes Type => AgentTypes.User;

        public override EntityTypes EntityType => EntityTypes.User;

        /// <summary>
        /// Name in the subject of emitted certificates, for users in the 'App' role
        /// </summary>
        [Required]
        [MaxLength(200)]
        public string Subject { get; set; }

        /// <summary>
        /// User's email address
        /// </summary>
        [MaxLength(200)]
        public string EmailAddress
        {
            get { return emailAddress; }
            set
            {
                emailAddress = value;
                // NormalizedEmailAddress is only set here, so it always follows EmailAddress; a
                // null address gives null.
                NormalizedEmailAddress = value?.DbNormalize();
            }
        }

        /// <summary>
        /// Email address in normalized for for database optimization
        /// </summary>
        [MaxLength(200)]
        public string NormalizedEmailAddress { get; private set; }

        /// <summary>
        /// Access to all subscriptions from the parent organization
        /// Only applies to users in the App role
        /// </summary>
        [NotMapped]
        public List<SubscriptionAccess> InheritedSubscriptions { get; set; }

        /// <summary>
        /// Info about the parent organization users in the App role
        /// </summary>
        [NotMapped]
        public Guid? ParentId { get; set; }

        /// <summary>
        /// Info about the parent organization users in the App role
        /// </summary>
        [NotMapped]
        public IEnumerable<string> ParentRootRoles { get; set; }

        /// <summary>
        /// The Brazilian CPF number in normalized form
        /// ('normalized' = 11 characters, only digits, 0 to 9)
        /// </summary>
        [MaxLength(11)]
        public string Cpf { get; set; }

        /// <summary>
        /// The phone number in E.164 format
        /// </summary>
        [MaxLength(20)]
        public string Phone { get; set; }

        /// <summary>
        /// The date of birth of the subject of certificates issued to this user
        /// </summary>
        public DateTime? DateOfBirth { get; set; }

        /// <summary>
        /// Personal subscription on which this user can issue certificates
        /// Required for normal Users in multiInstance mode
        /// </summary>
        public Subscription PersonalSubscription { get; set; }
    }
}
