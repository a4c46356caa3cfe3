using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using Melsano.Signer.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Signer.Site.Entities
{
    /// <summary>
    /// User account entity. Identifiers are soft-deleted, so every lookup here treats an identifier
    /// with IsDeleted set as absent.
    /// </summary>
    public partial class User : Agent, IUser<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>
    {
        public override AgentTypes Type => AgentTypes.User;

        public override EntityTypes EntityType => EntityTypes.User;


        [Required, MaxLength(200)]
        public string Subject { get; set; }

        private string emailAddress;

        // Note: 200 is used here for one of the following reasons:
        // - To keep keys indexable in SQL Server;
        // - To keep identifiers searchable from users. The NormalizedEmailAddress
        //   column has also been limited to the same size so it can be indexed;
        [MaxLength(200)]
        public string EmailAddress
        {
            get => emailAddress;

            set
            {
                emailAddress = value;

                // Keeps NormalizedEmailAddress in step with every assignment. A null address
                // clears it, and writing the backing field directly would leave the two out of
                // sync.
                NormalizedEmailAddress = value?.DbNormalize();
            }
        }

        [MaxLength(200)]
        public string NormalizedEmailAddress { get; private set; }

        [MaxLength(250)]
        public string MobileDeviceToken { get; set; }

        /// <summary>
        /// Identifier represents the user in your app
        /// </summary>
        [Required, MaxLength(50)]
        public string Identifier { get; set; }

        /// <summary>
        /// Builds a new list on each call with only non-deleted identifiers, in the order of the
        /// Identifiers list.
        /// </summary>
        public List<IdentifierDto> ListIdentifiers()
        {
            return Identifiers
                .Where(i => !i.IsDeleted)
                .Select(i => i.ToDto())
                .ToList();
        }

        /// <summary>
        /// Returns the default identifier for the user.
        /// </summary>
        /// <returns>An IdentifierDto object representing the default identifier.</returns>
        /// <remarks>
        /// If an identifier with the GrantId type exists, it will be returned as the default identifier.
        /// If not, the first identifier in the list will be returned as the default identifier.
        /// </remarks>
        public IdentifierDto GetDefaultIdentifier()
        {
            var result = ListIdentifiers();
            var grantIdIdentifier = result.FirstOrDefault(i => i.IsGrantId);

            if (grantIdIdentifier != null)
            {
                return grantIdIdentifier;
            }

            // No GrantId identifier exists, so the first non-deleted identifier in list order is
            // used.
            var firstIdentifier = result.FirstOrDefault();

            if (firstIdentifier != null)
            {
                return firstIdentifier;
            }

            // Reached only when the user has no non-deleted identifiers.
            return null;
        }

        /// <summary>
        /// Checks if the user has an identifier of a specific type.
        /// </summary>
        /// <param name="type">The type of the identifier to check for.</param>
        /// <returns>True if the user has an identifier of the specified type; otherwise, false.</returns>
        public bool HasIdentifierOfType(IdentifierTypes type)
        {
            // Returns false instead of throwing when Identifiers is null. The other lookups here
            // dereference it directly.
            return Identifiers != null && Identifiers.Any(i => i.Type == type && !i.IsDeleted);
        }

        /// <summary>
        /// Tries to get an identifier of a specific type.
        /// </summary>
        /// <param name="type">The type of the identifier to get.</param>
        /// <param name="identifier">The identifier of the specified type, if found.</param>
        /// <returns>True if an identifier of the specified type is found; otherwise, false.</returns>
        public bool TryGetIdentifierDtoOfType(IdentifierTypes type, out IdentifierDto identifier)
        {
            // ListIdentifiers has already dropped deleted identifiers. When several share a type,
            // the first in list order wins.
            identifier = ListIdentifiers().FirstOrDefault(i => i.Type == type);
            return identifier != null;
        }

        /// <summary>
        /// Attempts to get an identifier of a specific type from the current user.
        /// </summary>
        /// <param name="type">The type of the identifier to get.</param>
        /// <param name="identifier">When this method returns, contains the identifier of the specified type, if found; otherwise, null.</param>
        /// <returns>True if an identifier of the specified type is found; otherwise, false.</returns>
        public bool TryGetIdentifierOfType(IdentifierTypes type, out Identifier identifier)
        {
            identifier = Identifiers.FirstOrDefault(i => i.Type == type && !i.IsDeleted);
            return identifier != null;
        }

        public bool TryGetIdentifierForFlowAction(FlowAction fa, IdentifierTypes defaultType, out IdentifierDto identifier)
        {
            // The type the flow action picks for this user takes precedence. defaultType is used
            // only when that call returns null.
            var type = fa.GetIdentifierTypeForUser(this) ?? defaultType;
            return TryGetIdentifierDtoOfType(type, out identifier);
        }

        /// <summary>
        /// Try to get an identifier of a user by its id.
        /// </summary>
        /// <param name="id">The id of the identifier.</param>
        /// <param name="identifier">The identifier of the user, if found.</param>
        /// <returns>True if an identifier of the user is found; otherwise, false.</returns>
        public bool TryGetIdentifierById(Guid id, out Identifier identifier)
        {
            // A matching id on a deleted identifier still yields false and a null identifier.
            identifier = Identifiers.FirstOrDefault(i => i.Id == id && !i.IsDeleted);
            return identifier != null;
        }

        [MaxLength(25)]
        public string Phone { get; set; }

        [MaxLength(200)]
        public string SocialName { get; set; }

        [MaxLength(120)]
        public string AuthenticatorSecret { get; set; }

        public int? MostRecentAcceptedTermsOfUseVersionId { get; set; }
        public TermsOfUseVersion MostRecentAcceptedTermsOfUseVersion { get; set; }

        public Guid? SignatureInitialsImageId { get; set; }
        public SignatureInitialsImage SignatureInitialsImage { get; set; }

        public List<Notification> Notifications { get; set; }

        public List<DocumentUser> DocumentUsers { get; set; }

        public List<Signer> Signers { get; set; }

        public List<Approver> Approvers { get; set; }

        public List<SignRuleUser> SignRuleUsers { get; set; }

        public List<ApproverRuleUser> ApproverRuleUsers { get; set; }

        public List<Observer> Observers { get; set; }

        /// <summary>
        /// Deleted identifiers stay in this list. The private setter leaves additions to the list
        /// instance itself.
        /// </summary>
        public List<Identifier> Identifiers { get; private set; } = [];

        public bool ShouldReceiveWelcomeMessage { get; set; }

        /// <summary>
        /// The local subscription (if any) that created this user
        /// </summary>
        public Guid? CreatedBySubscriptionId { get; set; }

        /// <summary>
        /// The subscriptions this user will have access to.
        /// </summary>
        [NotMapped]
        public List<SubscriptionAccess> InheritedSubscriptions { get; set; }

        /// <summary>
        /// This is not used internally, but may be used by the host app.
        /// </summary>
        [NotMapped]
        public Guid? ParentId { get; set; }

        /// <summary>
        /// This is not used internally, but may be used by the host app.
        /// </summary>
        [NotMapped]
        public IEnumerable<string> ParentRootRoles { get; set; }

        [NotMapped]
        public NotificationLanguage? NotificationLanguage { get; set; }

        /// <summary>
        /// This is the persisted form of NotificationLanguage. A null or empty code means no
        /// language, and any code from EnumEncoding must fit in 3 characters.
        /// </summary>
        [MaxLength(3)]
        public string NotificationLanguageCode
        {
            get => NotificationLanguage != null
                ? EnumEncoding.GetCode(NotificationLanguage.Value)
                : null;
            set => NotificationLanguage = string.IsNullOrEmpty(value)
                ? null
                : EnumEncoding.GetValue<NotificationLanguage>(value);
        }
    }
}
