using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Signer.Site.Entities
{
    /// <summary>
    /// Application user; the email is kept alongside a normalized copy, and the user may hold
    /// several identifiers, of which only non-deleted ones count.
    /// </summary>
    public class User : Agent, IUser<Subscription, SubscriptionAccess, EntityTypes, Roles, RootRoles>
    {
        public override AgentTypes Type => AgentTypes.User;

        public override EntityTypes EntityType => EntityTypes.Users;

        // User subject (purpose of account creation).
        [Required]
        [MaxLength(200)]
        public string Subject { get; set; }

        private string emailAddress;

        [MaxLength(200)]
        public string EmailAddress
        {
            get => emailAddress;
            // The normalized copy is set in the same setter and has a private setter, so it can
            // only change through EmailAddress.
            set
            {
                emailAddress = value;
                this.NormalizedEmailAddress = value?.DbNormalize();
            }
        }

        [MaxLength(200)]
        public string NormalizedEmailAddress { get; private set; }

        [MaxLength(250)]
        public string MobileDeviceToken { get; set; }


        [Required]
        [MaxLength(50)]
        public string Identifier { get; set; }

        /// <summary>
        /// Soft-deleted identifiers stay in this list; every lookup below filters on IsDeleted.
        /// </summary>
        public List<Identifier> Identifiers { get; private set; } = new();

        public List<IdentifierDto> ListIdentifiers()
        {
            return
                this.Identifiers
                .Where(i => !i.IsDeleted)
                .Select(i => i.ToDto())
                .ToList();
        }

        /// <summary>
        /// Throws InvalidOperationException when the user has no non-deleted identifier.
        /// </summary>
        public IdentifierDto GetRequiredDefaultIdentifier()
        {
            return
                GetDefaultIdentifier()
                ?? throw new InvalidOperationException("User has no default identifier");
        }

        /// <summary>
        /// Picks the first grant identifier, otherwise the first non-deleted identifier in list
        /// order, otherwise null.
        /// </summary>
        public IdentifierDto GetDefaultIdentifier()
        {
            List<IdentifierDto> identifiers = ListIdentifiers();

            // Grant ID is what should be used.
            IdentifierDto grantIdentifier = identifiers.FirstOrDefault(i => i.IsGrantId);
            if (grantIdentifier != null)
            {
                return grantIdentifier;
            }


            // Might not be the best choice... but let's return the firs
            // identifier available if we can't find any grant ID.
            var first = identifiers.FirstOrDefault();
            if (first != null)
            {
                return first;
            }

            return null;
        }

        public bool HasIdentifierOfType(IdentifierTypes type)
        {
            // Also tolerates a null Identifiers list, unlike the other lookups.
            return this.Identifiers != null && this.Identifiers.Any(i => i.Type == type && !i.IsDeleted);
        }

        public bool TryGetIdentifierDtoOfType(IdentifierTypes type, out IdentifierDto identifier)
        {
            identifier = this.ListIdentifiers().FirstOrDefault(i => i.Type == type);
            return identifier != null;
        }

        public bool TryGetIdentifierOfType(IdentifierTypes type, out Identifier identifier)
        {
            identifier = this.Identifiers.FirstOrDefault(i => i.Type == type && !i.IsDeleted);
            return identifier != null;
        }

        public bool TryGetIdentifierForFlowAction(FlowAction fa, IdentifierTypes defaultType, out IdentifierDto identifier)
        {
            // The flow action's choice of identifier type wins; defaultType is used only when it
            // returns null.
            return TryGetIdentifierDtoOfType(fa.GetIdentifierTypeForUser(this) ?? defaultType, out identifier);
        }

        public bool TryGetIdentifierById(Guid id, out Identifier identifier)
        {
            identifier = this.Identifiers.FirstOrDefault(i => i.Id == id && !i.IsDeleted);
            return identifier != null;
        }


        [MaxLength(25)]
        public string Phone { get; set; }

        [MaxLength(120)]
        public string AuthenticatorSecret { get; set; }

        public int? MostRecentAcceptedTermsOfUseVersionId { get; set; }
        public TermsOfUseVersion MostRecentAcceptedTermsOfUseVersion { get; set; }

        public Guid? SignatureInitialsImageId { get; set; }
        public SignatureInitialsImage SignatureInitialsImage { get; set; }


        // Notifications created by the user.
        public List<Notification> Notifications { get; set; }


        // List of documents that the user accessed.
        public List<DocumentUser> DocumentUsers { get; set; }

        // List of signers linked to the user.
        public List<Signer> Signers { get; set; }

        // List of approvers linked to the user.
        public List<Approver> Approvers { get; set; }

        // List of sign rule users linked to the user.
        public List<SignRuleUser> SignRuleUsers { get; set; }

        // List of approver rule users linked to the user.
        public List<ApproverRuleUser> ApproverRuleUsers { get; set; }

        // List of thing observers linked to the user.
        public List<Observer> Observers { get; set; }

        public bool ShouldReceiveWelcomeMessage { get; set; }

        /// <summary>
        /// For new-style users, this is the main subscription (recipient) linked to the user as administrator.
        /// </summary>
        public Guid? CreatedBySubscriptionId { get; set; }

        [NotMapped]
        public List<SubscriptionAccess> InheritedSubscriptions { get; set; }

        [NotMapped]
        public Guid? ParentId { get; set; }

        [NotMapped]
        public IEnumerable<string> ParentRootRoles { get; set; } //API visualization

        [NotMapped]
        public NotificationLanguage? NotificationLanguage { get; set; }

        /// <summary>
        /// Null and empty strings both decode to no language; the getter writes null back, never an
        /// empty string.
        /// </summary>
        [MaxLength(3)]
        public string NotificationLanguageCode
        {
            get => NotificationLanguage == null ? null : EnumEncoding.GetCode(NotificationLanguage.Value);
            set => this.NotificationLanguage = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<NotificationLanguage>(value);
        }
    }
}
