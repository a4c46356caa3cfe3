/*
 * Supplies this site's business service on top of the generic engine service: it fills the
 * engine's hooks for subscriptions, users, applications, access rights, event logging and entity
 * lookup. User creation and update keep the local user record and the Grant ID account in step,
 * and identifier settings decide where a user's identifier comes from and whether it must be
 * unique. Event helpers pick the entity type and subscription scope before handing off to the
 * engine's event log. GetEntityAsync and GetName are used together: the first loads an entity from
 * its type and id, and the second gives a readable label for it. Writes are gathered in the shared
 * entities repository, and SaveChangesAsync at the end of each public operation stores them in one
 * go.
 */
using Grant.Id.Api.Applications;
using Grant.Id.Api.Models;
using Grant.Id.Client;
using Hangfire;
using Iugu.Net;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.ChildIntegration;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Subscriptions;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.ParentIntegration;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System.Globalization;
using System.Security.Claims;
using System.Text.RegularExpressions;
using static Melsano.Signer.Api.ErrorCodes;

namespace Melsano.Signer.Site.Business
{
    /// <summary>
    /// Binds the engine's generic business service to this site's repositories, entities, models
    /// and enums, so the inherited agent, subscription, event and model-error handling works on
    /// these concrete types.
    /// </summary>
    public class BusinessService : EngineBusinessService<
        EntitiesRepository, AppDbContext, RoleAuthorizationService, SubscriptionMapper, SubscriptionCache, MailFormatter, ModelConverter,
        ParentIntegrationHelper,
        Subscription, Agent, User, Application, SubscriptionAccess, ApplicationKey,
        SubscriptionData, SubscriptionModel,
        UserData, UserModel,
        AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel,
        EventTypes, EntityTypes, ErrorCodes, Roles, RootRoles, Permissions,
        BlobStorageFolders
        >
    {
        private readonly ILogger<BusinessService> logger;

        /// <summary>
        /// Repositories that GetEntityAsync dispatches to by entity type, plus those used directly
        /// by the user and access methods.
        /// </summary>
        private readonly ApproverRepository approverRepository;
        private readonly DocumentRepository documentRepository;
        private readonly DocumentUserRepository documentUserRepository;
        private readonly FolderAccessRepository folderAccessRepository;
        private readonly FolderRepository folderRepository;
        private readonly NotificationRepository notificationRepository;
        private readonly SettingRepository settingRepository;
        private readonly CertificateRepository certificateRepository;
        private readonly SignerRepository signerRepository;
        private readonly SignRuleRepository signRuleRepository;
        private readonly ReceiptRepository receiptRepository;
        private readonly SignedDocumentRepository signedDocumentRepository;
        private readonly SignRuleUserRepository signRuleUserRepository;
        private readonly ObserverRepository observerRepository;
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly SubscriptionAccessRepository subscriptionAccessRepository;
        private readonly UserRepository userRepository;
        private readonly EntitiesRepository entitiesRepository;
        private readonly TermsOfUseRepository termsOfUseRepository;
        /// <summary>
        /// Builds the API exceptions thrown for rule violations, each keyed by an error code.
        /// </summary>
        private readonly ExceptionBuilder exception;
        private readonly InvoiceRepository invoiceRepository;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly AttachmentRepository attachmentRepository;
        private readonly MeetingRepository meetingRepository;
        private readonly DocumentFlowRepository documentFlowRepository;
        private readonly SignatureImageRepository signatureImageRepository;
        private readonly IdentifierHandlerProvider identifierHandlerProvider;
        private readonly BillingPlanRepository billingPlanRepository;
        private readonly SignatureInitialsImageRepository signatureInitialsImageRepository;
        private readonly SecurityContextRepository securityContextRepository;
        private readonly IStringLocalizer<BusinessService> businessServiceLocalizer;
        private readonly IAuthorizationService authService;
        private readonly TemplateRepository templateRepository;
        private readonly IJobScheduler jobScheduler;
        private readonly ApproverRuleRepository approverRuleRepository;
        private readonly ApproverRuleUserRepository approverRuleUserRepository;
        /// <summary>
        /// Holds the unwrapped options value; the inherited OidcConfig property is still read in
        /// some places as an IOptions wrapper, and both point at the same settings.
        /// </summary>
        private readonly OidcConfig oidcConfig;
        private readonly IHttpContextAccessor httpContextAccessor;
        /// <summary>
        /// Decides whether identifiers are synced from Grant ID, which identifier type is the
        /// default, whether a type must be unique and whether an identifier is required.
        /// </summary>
        private readonly IOptions<IdentifierScopeConfig> identifierScopeConfig;
        private readonly RT.Comb.ICombProvider combProvider;
        private readonly AppDbContext appDbContext;
        private readonly SubscriptionContactRepository subscriptionContactRepository;

        /// <summary>
        /// The dependencies the engine needs go to the base constructor; the site-specific
        /// repositories and services are kept in the fields below.
        /// </summary>
        public BusinessService(ILogger<BusinessService> logger,
            IApiKeyHasher apiKeyHasher, IOptions<OidcConfig> oidcConfig, IOptions<EmailConfig> emailConfigAccessor, SubscriptionCache subscriptionCache,
            MailFormatter mailFormatter, IMailSender mailSender, IOptions<GeneralConfig> generalConfig, ParentIntegrationHelper parentIntegrationHelper,
            ModelConverter modelConverter, BlobStorage blobStorage, ApproverRepository approverRepository, DocumentRepository documentRepository,
            SignerRepository signerRepository, SignRuleRepository signRuleRepository, ReceiptRepository receiptRepository,
            SignedDocumentRepository signedDocumentRepository, SignRuleUserRepository signRuleUserRepository, ObserverRepository observerRepository,
            DocumentUserRepository documentUserRepository, FolderAccessRepository folderAccessRepository, FolderRepository folderRepository, NotificationRepository notificationRepository,
            SettingRepository settingRepository, CertificateRepository certificateRepository, SubscriptionRepository subscriptionRepository, SubscriptionAccessRepository subscriptionAccessRepository,
            UserRepository userRepository, EntitiesRepository entitiesRepository, TermsOfUseRepository termsOfUseRepository, RoleAuthorizationService roleAuthorizationService,
            IChildMapperProvider<SubscriptionModel, SubscriptionAccessModel, UserModel, Roles, RootRoles> childRoleMapperProvider,
            IGrantIdUserService grantIdUserService, ExceptionBuilder exception, InvoiceRepository invoiceRepository,
            IStringLocalizerHelper stringLocalizerHelper, IOptions<AppGeneralConfig> appGeneralConfig, AttachmentRepository attachmentRepository,
            MeetingRepository meetingRepository, DocumentFlowRepository documentFlowRepository, SignatureImageRepository signatureImageRepository,
            IdentifierHandlerProvider identifierHandlerProvider, BillingPlanRepository billingPlanRepository, SignatureInitialsImageRepository signatureInitialsImageRepository,
            SecurityContextRepository securityContextRepository, IStringLocalizer<BusinessService> businessServiceLocalizer, IAuthorizationService authService, TemplateRepository templateRepository, IJobScheduler jobScheduler, IHttpContextAccessor httpContextAccessor,
            ApproverRuleRepository approverRuleRepository, ApproverRuleUserRepository approverRuleUserRepository, IOptions<IdentifierScopeConfig> identifierScopeConfig, RT.Comb.ICombProvider combProvider, AppDbContext appDbContext, SubscriptionContactRepository subscriptionContactRepository) : base(
            entitiesRepository, logger, apiKeyHasher, oidcConfig, emailConfigAccessor, subscriptionCache, mailFormatter, mailSender, generalConfig,
            parentIntegrationHelper, modelConverter, blobStorage, roleAuthorizationService, childRoleMapperProvider, grantIdUserService, stringLocalizerHelper,
            httpContextAccessor)
        {
            this.logger = logger;
            this.approverRepository = approverRepository;
            this.documentRepository = documentRepository;
            this.signerRepository = signerRepository;
            this.signRuleRepository = signRuleRepository;
            this.receiptRepository = receiptRepository;
            this.signedDocumentRepository = signedDocumentRepository;
            this.signRuleUserRepository = signRuleUserRepository;
            this.observerRepository = observerRepository;
            this.documentUserRepository = documentUserRepository;
            this.folderAccessRepository = folderAccessRepository;
            this.folderRepository = folderRepository;
            this.notificationRepository = notificationRepository;
            this.settingRepository = settingRepository;
            this.certificateRepository = certificateRepository;
            this.subscriptionRepository = subscriptionRepository;
            this.subscriptionAccessRepository = subscriptionAccessRepository;
            this.userRepository = userRepository;
            this.entitiesRepository = entitiesRepository;
            this.termsOfUseRepository = termsOfUseRepository;
            this.exception = exception;
            this.invoiceRepository = invoiceRepository;
            this.appGeneralConfig = appGeneralConfig;
            this.attachmentRepository = attachmentRepository;
            this.meetingRepository = meetingRepository;
            this.documentFlowRepository = documentFlowRepository;
            this.signatureImageRepository = signatureImageRepository;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.billingPlanRepository = billingPlanRepository;
            this.signatureInitialsImageRepository = signatureInitialsImageRepository;
            this.securityContextRepository = securityContextRepository;
            this.businessServiceLocalizer = businessServiceLocalizer;
            this.authService = authService;
            this.templateRepository = templateRepository;
            this.jobScheduler = jobScheduler;
            this.approverRuleRepository = approverRuleRepository;
            this.approverRuleUserRepository = approverRuleUserRepository;
            // Unwrapped once here, so later reads of oidcConfig skip the options wrapper.
            this.oidcConfig = oidcConfig.Value;
            this.httpContextAccessor = httpContextAccessor;
            this.identifierScopeConfig = identifierScopeConfig;
            this.combProvider = combProvider;
            this.appDbContext = appDbContext;
            this.subscriptionContactRepository = subscriptionContactRepository;
        }

        /// <summary>
        /// Re-exposes the inherited configuration publicly so code outside the class hierarchy can
        /// read it.
        /// </summary>
        public IOptions<GeneralConfig> GeneralConfig => base.GeneralConfig;

        public Agent CurrentAgent => Agent;

        /// <summary>
        /// Returns null when the request has no authenticated agent, so callers can branch instead
        /// of handling an exception.
        /// </summary>
        public Agent? AgentIfAny()
        {
            if (Agent == null) return null;

            return CurrentAgent;
        }

        /// <summary>
        /// True only when an agent is present, it is a user, and its id equals userId; the
        /// null-conditional check makes a missing agent give false.
        /// </summary>
        public bool AgentIsUserAndHasId(Guid userId)
        {
            return Agent?.Type == AgentTypes.User && ((User)Agent).Id == userId;
        }

        /// <summary>
        /// A direct cast of the current agent, meant for requests authenticated as an application.
        /// </summary>
        public Application? CurrentApplication => (Application)Agent;

        public User UserAgent()
        {
            return GetUserAgent();
        }

        /// <summary>
        /// Like UserAgent, but returns null instead of resolving the user when no agent is present.
        /// </summary>
        public User? UserAgentIfAny()
        {
            if (Agent == null) return null;

            return GetUserAgent();
        }

        public Dictionary<string, List<string>> ValidationErrors => ModelErrors;

        public void EnsureNormalSubscriptionSpecified() => base.EnsureNormalSubscriptionSpecified();

        public SubscriptionSpecifier? RequestSubscription => base.RequestSubscription;

        /// <summary>
        /// Guards against user tokens: any agent that is not an application is rejected with the
        /// OAuth unauthorized-client error before the cast.
        /// </summary>
        public Application ApplicationAgent()
        {
            if (Agent.Type != AgentTypes.Application)
            {
                throw exception.Api(ErrorCodes.OAuthUnauthorizedClient);
            }

            return (Application)Agent;
        }

        /// <summary>
        /// An application key bound to one subscription always uses that subscription; an unbound
        /// key must name a normal subscription on the request, otherwise
        /// EnsureNormalSubscriptionSpecified throws.
        /// </summary>
        public Guid ApplicationSubscriptionId()
        {
            var app = ApplicationAgent();
            Guid subscriptionId;
            if (app.SubscriptionId != null)
            {
                subscriptionId = app.SubscriptionId.Value;
            }
            else
            {
                EnsureNormalSubscriptionSpecified();
                subscriptionId = RequestSubscription!.Value.NormalSubscriptionId;
            }

            return subscriptionId;
        }

        #region Other operations
        /// <summary>
        /// Reads the first four bytes of the Guid as an Int32, undoing IntToGuid. Entities with
        /// integer keys, such as invoices and terms-of-use versions, are logged under a Guid and
        /// turned back here when looked up.
        /// </summary>
        public int GuidToInt(Guid guid)
        {
            byte[] b = guid.ToByteArray();
            var number = BitConverter.ToInt32(b, 0);

            return number;
        }
        /// <summary>
        /// Puts the integer's four bytes at the start of a 16-byte array and leaves the other
        /// twelve bytes zero. For example, 42 becomes a Guid whose first byte is 0x2A, and
        /// GuidToInt on that Guid gives 42 again, because both sides use BitConverter's byte order.
        /// </summary>
        public Guid IntToGuid(int i)
        {
            byte[] bytes = new byte[16];
            BitConverter.GetBytes(i).CopyTo(bytes, 0);
            return new Guid(bytes);
        }
        #endregion

        #region Event log methods
        /// <summary>
        /// Overload for entities with integer keys: the id is widened to a Guid so every event is
        /// stored with the same id type.
        /// </summary>
        public void AddEntityEvent(EventTypes type, EntityTypes entityType, int entityId, SubscriptionSpecifier subscription, string? details = null)
        {
            AddEntityEvent(type, entityType, IntToGuid(entityId), subscription, details);
        }
        public void AddEntityEvent(EventTypes type, EntityTypes entityType, Guid entityId, SubscriptionSpecifier subscription, string? details = null)
        {
            AddEvent(type, entityType, entityId, subscription, details);
        }
        /// <summary>
        /// Document events are scoped to the document's own subscription.
        /// </summary>
        public void AddEvent(EventTypes type, Document doc, string? details = null)
        {
            AddEntityEvent(type, EntityTypes.Document, doc.Id, doc.SubscriptionSpecifier, details);
        }
        /// <summary>
        /// Sets up the agent and subscription context first so that the event is credited to the
        /// given agent, which can be an agent resolved from a ticket and not the request's agent.
        /// </summary>
        public async Task AddEventAsync(EventTypes type, Document doc, Agent? agent, string? details = null)
        {
            await InitializeAsync(agent, doc.SubscriptionSpecifier);
            AddEvent(type, EntityTypes.Document, doc.Id, doc.SubscriptionSpecifier, details);
        }
        /// <summary>
        /// Attachments carry no subscription here, so the caller passes it in.
        /// </summary>
        public void AddEvent(EventTypes type, Attachment attachment, Guid subscriptionId, string? details = null)
        {
            AddEntityEvent(type, EntityTypes.Attachment, attachment.Id, new SubscriptionSpecifier(subscriptionId), details);
        }
        public void AddEvent(EventTypes type, int termOfUseVersionId, Guid subscriptionId, string? details = null)
        {
            AddEntityEvent(type, EntityTypes.TermsOfUse, termOfUseVersionId, new SubscriptionSpecifier(subscriptionId), details);
        }
        /// <summary>
        /// Terms-of-use versions are global, so their events are logged under the root
        /// subscription.
        /// </summary>
        public void AddEvent(EventTypes type, TermsOfUseVersion termsVersion, string? details = null)
        {
            AddEntityEvent(type, EntityTypes.TermsOfUse, termsVersion.Id, SubscriptionSpecifier.Root, details);
        }
        public void AddEvent(EventTypes type, Folder folder, string? details = null)
        {
            AddEntityEvent(type, EntityTypes.Folder, folder.Id, folder.SubscriptionSpecifier, details);
        }
        public void AddEvent(EventTypes type, DocumentFlow flow, string? details = null)
        {
            AddEntityEvent(type, EntityTypes.DocumentFlow, flow.Id, flow.SubscriptionSpecifier, details);
        }
        /// <summary>
        /// Subscription events are scoped to the subscription itself.
        /// </summary>
        public void AddSubEvent(EventTypes type, Subscription subscription, string? details = null)
        {
            AddEntityEvent(type, EntityTypes.Subscription, subscription.Id, new SubscriptionSpecifier(subscription.Id), details);
        }

        /// <summary>
        /// Signature images, initials images, certificates, security contexts and plain billing
        /// plan events are logged at root scope, not under any customer subscription.
        /// </summary>
        public void AddEvent(EventTypes type, SignatureImage image, string? details = null)
        {
            AddEvent(type, EntityTypes.SignatureImage, image.Id, SubscriptionSpecifier.Root, details);
        }

        public void AddEvent(EventTypes type, SignatureInitialsImage image, string? details = null)
        {
            AddEvent(type, EntityTypes.SignatureInitialsImage, image.Id, SubscriptionSpecifier.Root, details);
        }

        public void AddEvent(EventTypes type, Certificate certificate, string? details = null)
        {
            AddEvent(type, EntityTypes.Certificate, certificate.Id, SubscriptionSpecifier.Root, details);
        }

        public void AddEvent(EventTypes type, BillingPlan billingPlan, string? details = null)
        {
            AddEvent(type, EntityTypes.BillingPlan, billingPlan.Id, SubscriptionSpecifier.Root, details);
        }

        /// <summary>
        /// The same billing plan event can instead be scoped to a given subscription, for example
        /// when that subscription's plan changes.
        /// </summary>
        public void AddEvent(EventTypes type, BillingPlan billingPlan, Subscription subscription, string? details = null)
        {
            AddEvent(type, EntityTypes.BillingPlan, billingPlan.Id, new SubscriptionSpecifier(subscription.Id), details);
        }

        public void AddEvent(EventTypes type, SecurityContext securityContext, string? details = null)
        {
            AddEvent(type, EntityTypes.SecurityContext, securityContext.Id, SubscriptionSpecifier.Root, details);
        }

        public void AddEvent(EventTypes type, Template template, string? details = null)
        {
            AddEvent(type, EntityTypes.Template, template.Id, template.SubscriptionSpecifier, details);
        }

        public void AddEvent(EventTypes type, SubscriptionContact subscriptionContact, string? details = null)
        {
            AddEvent(type, EntityTypes.SubscriptionContact, subscriptionContact.Id, subscriptionContact.SubscriptionSpecifier, details);
        }
        #endregion

        /// <summary>
        /// Hook called while a subscription is created: copies the identifier and stamps both
        /// creation and update times before the engine saves.
        /// </summary>
        public override Task CreateSubscriptionBeforeSaveChangesAsync(
            SubscriptionData data, Subscription sub)
        {
            sub.Identifier = data.Identifier;
            sub.CreationDate = DateTimeOffset.Now;
            sub.UpdateDate = DateTimeOffset.Now;

            return Task.CompletedTask;
        }

        /// <summary>
        /// On update only the identifier and update time change; CreationDate keeps its first
        /// value.
        /// </summary>
        public override Task UpdateSubscriptionBeforeSaveChangesAsync(Subscription sub, SubscriptionData data)
        {
            sub.Identifier = data.Identifier;
            sub.UpdateDate = DateTimeOffset.Now;

            return Task.CompletedTask;
        }

        // Called to register new users
        public override async Task RegisterUserBeforeSaveChangesAsync(ClaimsPrincipal userIdentity, User user)
        {
			// With Grant ID sync on, a non-empty CPF claim from the sign-in token becomes the
			// user's identifier; with sync off, or with no claim, the identifier is left as it is.
			if (!this.identifierScopeConfig.Value.DisableGrantIdIdentifierSync)
			{
				var cpfClaim = userIdentity.FindFirst(OidcConfig.Value.CpfClaim);
				if (!string.IsNullOrEmpty(cpfClaim?.Value))
				{
                    user.Identifier = cpfClaim.Value;
				}
			}

			// The personal subscription is only queued here, not saved.
			await CreateUserPersonalSubscriptionAsync(user);
        }

        public override Task<Application> CreateApplicationAsync(ApplicationData<AuthorizationData, RootAuthorizationData, Roles, RootRoles> data)
        {
            // makes grantAppId to be null, this way it is not saved to the database, this way we can support multiple user authentication modes with the same grant application
            if (string.IsNullOrEmpty(data.RootAuthorizationData.GrantAppId))
            {
                data.RootAuthorizationData.GrantAppId = null;
            }

            return base.CreateApplicationAsync(data);
        }

        /// <summary>
        /// Creates a local user and records its identifiers. The personal subscription is queued,
        /// and everything is saved at the end in one SaveChangesAsync.
        /// </summary>
        public override async Task<User> CreateUserAsync(UserData data)
        {

            // With sync on, the identifier comes from Grant ID: from the account username when the
            // configured CPF claim is preferred_username, otherwise from the claim with that name,
            // matched case-insensitively.
            string? grantIdentifier = null;
            if (!identifierScopeConfig.Value.DisableGrantIdIdentifierSync)
            {
                //caso esteja em grant id, obtém cpf de lá para usar como identificador
                if (OidcConfig.Value.CpfClaim.Equals("preferred_username", StringComparison.InvariantCultureIgnoreCase))
                {
                    grantIdentifier = (await GrantIdUserService.GetUserAsync(data.Subject)).Username;
                }
                else
                {
                    var claims = await GrantIdUserService.GetUserClaimsAsync(data.Subject);
                    grantIdentifier = claims.FirstOrDefault(c => OidcConfig.Value.CpfClaim.Equals(c.Name, StringComparison.InvariantCultureIgnoreCase))?.Value;
                }
            }

            // Picks the main identifier: a non-empty Grant ID value wins. Otherwise, with sync
            // off, the request's identifier is used, but only if its type is the default type; in
            // every other case it is null.
            string? identifier = grantIdentifier?.NonEmptyOrNull() ?? (identifierScopeConfig.Value.DisableGrantIdIdentifierSync && data.IdentifierType == identifierScopeConfig.Value.GetDefaultIdentifierType()
                ? data.Identifier.NonEmptyOrNull()
                : null);

            // Throws MandatoryIdentifierMissing before anything is added when the configuration
            // requires an identifier and none is present.
            ensureIdentifierIsInformed(data, identifier);

            var user = new User
            {
                Id = Guid.NewGuid(),
                EmailAddress = data.EmailAddress,
                Name = data.Name,
                Subject = data.Subject,
                Phone = data.Phone,
                Identifier = identifier,
            };

            // Root roles are granted only when the request targets the root subscription; in any
            // other scope they are ignored and left empty.
            user.RootRoles = RequestSubscription is { IsRoot: true } ? data.RootAuthorizationData.Roles ?? [] : [];
            user.AppSubscriptions = [];
            user.CreatedBySubscriptionId = data.CreatedBySubscriptionId;

			// Records the identifier given in the request under its declared type. The value is
			// normalized for the lookup, and creation is refused when the type is configured as
			// unique and that value is already in use.
			if (!string.IsNullOrWhiteSpace(data.Identifier) && data.IdentifierType != null)
			{
				var idHandler = identifierHandlerProvider.GetHandlerOfType(data.IdentifierType);

                var normalized = idHandler.NormalizeIdentifier(data.Identifier);
                var unique = identifierScopeConfig.Value.GetModeForType(data.IdentifierType.Value).IsUnique()
                    && await userRepository.IsIdentifierUsedAsync(normalized, data.IdentifierType.Value);

                // Despite its name, this flag is true when the value must be unique and is already
                // taken, and that blocks creation.
                if (unique)
				{
					throw exception.Api(idHandler.IdentifierAlreadyBeingUsedCode, new { identifier = data.Identifier });
				}

                userRepository.AddNewIdentifier(user, data.IdentifierType.Value, data.Identifier);
			}

			// Also records the Grant ID identifier under the default type. This is skipped when
			// the request's type is already the default, so that type is not added twice.
			if (!string.IsNullOrEmpty(grantIdentifier) &&
                data.IdentifierType != identifierScopeConfig.Value.GetDefaultIdentifierType())
            {
                var grantIdType = identifierScopeConfig.Value.GetDefaultIdentifierType();
                var idHandler = identifierHandlerProvider.GetHandlerOfType(grantIdType);

                var normalized = idHandler.NormalizeIdentifier(grantIdentifier);
                var unique = identifierScopeConfig.Value.GetModeForType(grantIdType).IsUnique()
                    && await userRepository.IsIdentifierUsedAsync(normalized, grantIdType);

                if (unique)
                {
                    throw exception.Api(idHandler.IdentifierAlreadyBeingUsedCode, new { identifier = grantIdentifier });
                }

                userRepository.AddNewIdentifier(user, grantIdType, grantIdentifier);
            }

            // The user, its event and its personal subscription are all tracked before the single
            // save below, so a failure in any earlier step stores nothing.
            EntitiesRepository.AddEntity(user);
            AddEvent(EventTypes.UserCreated, EntityTypes.User, user.Id, SubscriptionSpecifier.Root);
            await CreateUserPersonalSubscriptionAsync(user);

            // Do the final save
            await EntitiesRepository.SaveChangesAsync();

            return user;
        }

		/// <summary>
		/// Two modes. With multiple identifiers per user, it fails only if at least one identifier
		/// is required and neither the default identifier nor the request's identifier is given.
		/// Otherwise it fails if an identifier value is required and the default identifier is
		/// empty. For example, in multi mode with defaultIdentifier null and data.Identifier set,
		/// it passes.
		/// </summary>
		private void ensureIdentifierIsInformed(UserData data, string? defaultIdentifier)
		{
			var config = identifierScopeConfig.Value;

			var isMissing = config.EnableMultipleIdentifiersPerUser
				? config.IsAtLeastOneIdentifierRequired()
					&& string.IsNullOrEmpty(defaultIdentifier)
					&& string.IsNullOrEmpty(data.Identifier)
				: config.IsIdentifierValueRequired()
                    && string.IsNullOrEmpty(defaultIdentifier);

            if (!isMissing)
			{
				return;
			}

			logger.LogWarning("No identifier was informed for user {Subject} and the configuration requires one", data.Subject);
            throw exception.Api(MandatoryIdentifierMissing);
        }

		/// <summary>
		/// Idempotent: if the user already has a personal subscription, it only logs a warning. It
		/// does not save; the caller's later SaveChangesAsync stores the new subscription.
		/// </summary>
		public async Task CreateUserPersonalSubscriptionAsync(User user)
        {
            // Makes sure the collection exists on a user just built in memory before the
            // subscription is linked to it.
            user.AppSubscriptions ??= [];

            // Check that the personal does not exists
            var subscription = await userRepository.GetUserPersonalSubscriptionAsync(user.Id, false, true);
            if (subscription != null)
            {
                logger.LogWarning($"The user {user.Id} already has a personal subscription");
                return;
            }

            subscriptionRepository.CreatePersonal(user.Id);
        }

		/// <summary>
		/// Entry point for access changes on the request's subscription: it needs a normal
		/// subscription, valid authorization data, and a subscription that is not a personal one,
		/// that is one with no OwnerId.
		/// </summary>
		public override async Task UpdateSubscriptionAccessAsync(Agent agent, AuthorizationData data)
        {
            EnsureNormalSubscriptionSpecified();
            EnsureAuthorizationDataIsValid(data);

            // Check whether the subscription is a customer one
            var subscription = await subscriptionRepository.SelectByIdAsync(RequestSubscription.Value.NormalSubscriptionId);
            if (subscription.OwnerId != null)
            {
                throw exception.Api(CannotAlterUserPersonalSubscription);
            }

			await UpdateSubscriptionAccessAsync(agent, subscription, data.Roles);
        }

		/// <summary>
		/// Sets an agent's roles in a subscription inside a transaction. If the current agent would
		/// lose SubscriptionSettings on its own access, it first counts the other administrators,
		/// and with none left it refuses unless allowRemoveLastAdmin is set.
		/// </summary>
		public async Task UpdateSubscriptionAccessAsync(Agent agent, Subscription subscription, IEnumerable<Roles> roles, bool allowRemoveLastAdmin = false)
		{
			if (!allowRemoveLastAdmin && agent.Id == CurrentAgent.Id && !roles.Contains(Roles.SubscriptionSettings))
            {
                // The current user is excluded from the count, so zero means no one else could
                // still manage the subscription. This relies on the current agent being a user.
                int count = await subscriptionAccessRepository.CountAdministratorsAsync(subscription.Id, UserAgent().Id);
                if (count == 0)
                {
                    throw exception.Api(ErrorCodes.LastAdministratorRemoved, null);
                }
            }

            // Checked again because this overload can be called directly, without the entry
            // point's check.
            if (subscription.OwnerId != null)
            {
                throw exception.Api(ErrorCodes.CannotChangeRightsInUserSubscription, null);
            }

            var transaction = await EntitiesRepository.BeginTransactionAsync();
            try
            {
                var command = await subscriptionAccessRepository.SelectBySubscriptionAndUserIdAsync(subscription.Id, agent.Id);
                // With no existing access row a new one is created with the roles; otherwise the
                // roles are overwritten, not merged.
                if (command == null)
                {
                    command = subscriptionAccessRepository.Create(subscription, agent.Id, roles);
                }
                else
                {
                    command.Roles = roles;
                }

                // An empty role set takes away access, so the agent's folder accesses in this
                // subscription are deleted too.
                if (!command.Roles.Any())
                {
                    await OnSubscriptionAccessRemovedAsync(agent.Id, subscription.Id);
                }

                AddEvent(EventTypes.SubscriptionAccessUpdated, agent.EntityType, agent.Id, new SubscriptionSpecifier(subscription.Id), "Granted roles: " + roles.JoinAsString());
                await EntitiesRepository.SaveChangesAsync();
                // Commit comes before enqueueing the job, so the background job reads the
                // committed roles.
                await transaction.CommitAsync();

                if (agent is User)
                {
                    jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateSubscriptionAccess(subscription.Id, agent.Id, JobCancellationToken.Null));
                }
            }
            finally
            {
                // If an exception occurs before the commit, disposing the uncommitted transaction
                // rolls back every change made inside it, including the folder-access delete.
                transaction.Dispose();
            }
        }

        /// <summary>
        /// Records a model error for an item at a given position in a list property, with a fixed
        /// "is required" message.
        /// </summary>
        public void AddIndexedRequiredProperty(string model, int index, string property)
        {
            AddIndexedModelError(model, index, property, property + " is required");
        }

        public void AddRequiredPropertyModelError(string property)
        {
            AddModelError(property, property + " is required");
        }

        public void ClearModelErrors()
        {
            ModelErrors.Clear();
        }

		/// <summary>
		/// Only the name and identifier are taken from the incoming data; other subscription fields
		/// are not copied here.
		/// </summary>
		protected override void FillSubscriptionFromData(Subscription sub, SubscriptionData data)
        {
            sub.Name = data.Name;
            sub.Identifier = data.Identifier;
        }

		protected override Subscription CreateInstanceFromSubscriptionData(SubscriptionData data)
        {
            var sub = new Subscription();
            FillSubscriptionFromData(sub, data);
            return sub;
        }

        /// <summary>
        /// Base query for user listing, with subscription links loaded. With a request subscription
        /// and no global search: in root scope it keeps users with any root role, otherwise users
        /// with any role in that subscription. A global search or a missing subscription gives all
        /// users.
        /// </summary>
        protected override IQueryable<User> FilterSubscription(bool globalSearch)
		{
            IQueryable<User> query = EntitiesRepository.Users
                .Include(u => u.AppSubscriptions)
                    .ThenInclude(sa => sa.Subscription);
            if (RequestSubscription is { } reqSub && !globalSearch)
            {
                if (reqSub.IsRoot)
                {
                    query = query.Where(u => u.RootRoleFlags != (ulong)RootRoles.None);
                }
                else
                {
                    query = query.Where(u => u.AppSubscriptions.Any(sa => sa.SubscriptionId == reqSub.DbSubscriptionId && sa.RoleFlags != (ulong)Roles.None));
                }
            }

            return query;
        }

        /// <summary>
        /// With parent integration on, the listing is taken from the parent system. Otherwise it
        /// filters, searches, sorts, pages, strips personal subscriptions, and converts each user
        /// with its agent subscriptions.
        /// </summary>
        public override async Task<PaginatedSearchResponse<UserModel>> GetUsersAsync(PaginatedSearchParams parameters, bool globalSearch)
        {
            if (ParentIntegrationHelper.IsIntegrationEnabled())
            {
                return await ParentIntegrationHelper.GetUsersAsync(RequestSubscription, parameters);
            }

			var query = FilterSubscription(globalSearch);

            var identifierHandler = identifierHandlerProvider.GetHandler();

            // The search text always matches name or email. It also matches the identifier only
            // when the normalized text is longer than 3 characters, the text has no '@', and the
            // normalized length is at least 75% of the raw length.
            if (!string.IsNullOrEmpty(parameters.Q))
			{
                var normalizedIdentifier = identifierHandler.NormalizeIdentifier(parameters.Q);
                // Share of the search text kept by normalization. For example, an 11-character
                // result from a 14-character query gives 1100/14, about 78.6, so the identifier is
                // also searched; a result of 10 characters gives about 71.4, and it is not.
                var identifierHit = (float)(normalizedIdentifier?.Length ?? 1) * 100 / parameters.Q.Length;

				var matchesIdentifierAlso = !string.IsNullOrEmpty(normalizedIdentifier)
					&& !parameters.Q.Contains("@")
					&& normalizedIdentifier?.Length > 3
					&& identifierHit >= 75;

				if (matchesIdentifierAlso)
				{
					query = query.Where(u => u.Name.Contains(parameters.Q)
						|| u.EmailAddress.Contains(parameters.Q)
						|| u.Identifier.Contains(normalizedIdentifier));
				}
				else
				{
					query = query.Where(u => u.Name.Contains(parameters.Q) || u.EmailAddress.Contains(parameters.Q));
				}
			}

			query = query.OrderBy(u => u.Name, parameters.Order);

			// Paging runs in the database. Personal subscriptions are then removed from the loaded
			// collections in memory, so the models list only shared subscriptions.
			List<User> users = await query.Skip(parameters.Offset).Take(parameters.Limit).ToListAsync();
			users.ForEach(u => u.AppSubscriptions.RemoveAll(s => s.Subscription.OwnerId != null));

			var models = new List<UserModel>();
			foreach (var user in users)
            {
				// Each user's agent subscriptions are fetched one after another, so the number of
				// queries grows with the page size.
				models.Add(ModelConverter.ToModel(user, RequestSubscription, await GetAgentSubscriptionsAsync(user)));
			}

			// TotalCount runs the filtered, unpaged query again, so it gives the size of the full
			// result, not of this page.
			return new()
			{
				Items = models,
				TotalCount = await query.CountAsync()
			};
        }

        public override async Task<User> GetUserAsync(Guid id)
        {
            return await GetUserAsync(id, RequestSubscription);
        }

        /// <summary>
        /// FirstAsync throws when no user has the id. With parent integration on, parent data is
        /// added to the user; otherwise personal subscriptions are removed from the loaded links.
        /// </summary>
        public async Task<User> GetUserAsync(Guid id, SubscriptionSpecifier? subSpecifier)
        {
            // Load user and check if exists
            var user = await EntitiesRepository.Users
                .Include(u => u.AppSubscriptions)
                    .ThenInclude(sa => sa.Subscription)
                .FirstAsync(u => u.Id == id);

            if (ParentIntegrationHelper.IsIntegrationEnabled())
            {
                await ParentIntegrationHelper.AddParentInfoAsync(user, subSpecifier);
            }
            else
            {
                // Remove the user subscriptions from all subscriptions
                user.AppSubscriptions.RemoveAll(s => s.Subscription.OwnerId != null);
            }

            return user;
        }

        /// <summary>
        /// Updates Grant ID first and the local record second, so a Grant ID failure, rethrown as
        /// an ApiException with its description, leaves the local user unchanged.
        /// </summary>
        public async override Task<User> UpdateUserAsync(string subject, UserData data)
        {
            var user = await GetUserBySubjectAsync(subject);

            // fetch grant id user first
            var grantIdUser = await GrantIdUserService.GetUserAsync(user.Subject);
            // prepare request with the updated fields
            var request = await GetGrantIdUpdateUserRequestAsync(user, data, grantIdUser);
            // Update on Authority
            try
            {
                await GrantIdUserService.UpdateUserAsync(subject, request);
            }
            catch (GrantIdApiException ex)
            {
                throw new ApiException(UserOperationFailedUpdateGrantId, ex.Description);
            }

            // The repository applies the new values and returns a text diff, which is stored as
            // the event details.
            var diff = userRepository.UpdateUserAndReturnDiff(user, data);

            // Falls back to the root scope when the request names no subscription.
            AddEntityEvent(EventTypes.UserUpdated, EntityTypes.User, user.Id, RequestSubscription ?? SubscriptionSpecifier.Root, diff);
            await EntitiesRepository.SaveChangesAsync();

            return user;
        }

		/// <summary>
		/// Builds the Grant ID update from the local data. The phone keeps only digits, dots and
		/// '+', so "+1 (555) 010-2030" becomes "+15550102030". An empty email is sent as null, and
		/// the current Grant ID username is kept unless the identifier replaces it.
		/// </summary>
		protected override Task<ApplicationCreateUserRequest> GetGrantIdUpdateUserRequestAsync(User user, UserData data, UserInfoModel grantIdUser)
		{
            string? phone = !string.IsNullOrEmpty(data.Phone) ? Regex.Replace(data.Phone, "[^.0-9+]", "") : null;

			var request = new ApplicationCreateUserRequest()
			{
				Name = data.Name,
				Email = data.EmailAddress == string.Empty ? null : data.EmailAddress,
			    Phone = phone,
			    Username = grantIdUser.Username,
                Claims = null!
			};

			// Identifier sync applies only when sync is on and the identifier's type, or the
			// default type if none is given, is the default type.
			var defaultIdentifier = identifierScopeConfig.Value.GetDefaultIdentifierType();
            var type = data.IdentifierType ?? defaultIdentifier;
            if (!identifierScopeConfig.Value.DisableGrantIdIdentifierSync && type == defaultIdentifier)
			{
				// When the Grant ID username holds the CPF, the identifier replaces the username.
				// Otherwise it is written into the CPF claim: the claim is created if absent, set
				// when a value is given, and removed when the identifier is empty.
				if (oidcConfig.IsUsernameCpf())
				{
					request.Username = data.Identifier;
				}
				else
				{
                    var cpfClaimOnGrantId = grantIdUser.Claims?.FirstOrDefault(c => c.Name == oidcConfig.CpfClaim);
					if (!string.IsNullOrEmpty(data.Identifier))
					{
						if (cpfClaimOnGrantId == null)
						{
							cpfClaimOnGrantId = new() { Name = oidcConfig.CpfClaim };
							grantIdUser.Claims.Add(cpfClaimOnGrantId);
						}

						cpfClaimOnGrantId.Value = data.Identifier;
					}
					else if (cpfClaimOnGrantId != null)
					{
						grantIdUser.Claims.Remove(cpfClaimOnGrantId);
					}

					// The whole claim list is sent, not only the CPF claim, so the other claims
					// are passed on with their current values.
					request.Claims = grantIdUser.Claims.Select(c => new ClaimModel()
					{
						Name = c.Name,
						DisplayName = c.DisplayName,
						Value = c.Value
					}).ToList();
				}
			}

			return Task.FromResult(request);
		}

		/// <summary>
		/// Runs the base OIDC update, then syncs the identifier and phone from the sign-in claims.
		/// It returns true if any of these changed the user.
		/// </summary>
		protected override bool UpdateOidcInfo(User user, ClaimsPrincipal userIdentity)
		{
			var oidcInfoChanged = base.UpdateOidcInfo(user, userIdentity);

			//update user.Identifier with oidc info
			if (!identifierScopeConfig.Value.DisableGrantIdIdentifierSync)
			{
				var cpfClaimOnOidc = userIdentity.FindFirst(oidcConfig.CpfClaim)?.Value;

				var defaultIdentifier = identifierScopeConfig.Value.GetDefaultIdentifierType();
				var idHandler = identifierHandlerProvider.GetHandlerOfType(defaultIdentifier);
				// The claim is normalized with the default type's handler before the comparison,
				// so a value that differs only in format still counts as a change.
				cpfClaimOnOidc = idHandler.NormalizeIdentifier(cpfClaimOnOidc);

				if (!string.IsNullOrEmpty(cpfClaimOnOidc))
				{
					if (user.Identifier != cpfClaimOnOidc)
					{
						user.Identifier = cpfClaimOnOidc;
						oidcInfoChanged = true;
					}

					// Keeps the identifiers collection in step with user.Identifier: the
					// default-type entry is added or corrected when it is missing or differs.
					if (!user.TryGetIdentifierDtoOfType(defaultIdentifier, out var defaultIdentifierDto) || defaultIdentifierDto.Value != user.Identifier)
					{
                        //ensures user.Identifier is also informed in Identifiers
						userRepository.AddOrUpdateIdentifierOfUser(user, defaultIdentifier, user.Identifier);
                        oidcInfoChanged = true;
                    }
				}
			}

			// A non-empty phone claim overwrites the stored phone; an absent claim never clears
			// it.
			var phoneOidc = userIdentity.FindFirst("phone")?.Value;
			if (!string.IsNullOrEmpty(phoneOidc) && phoneOidc != user.Phone)
			{
				user.Phone = phoneOidc;
				oidcInfoChanged = true;
			}

			return oidcInfoChanged;
		}

		/// <summary>
		/// Sends the update through UpdateUserAsync, which also updates Grant ID, logs an event and
		/// saves.
		/// </summary>
		protected override async Task UpdateUserBeforeSaveChangesAsync(User user, UserData data)
		{
            await UpdateUserAsync(user.Subject, data);
		}

		// Called when a signature is done
		public async Task SaveEventAsync(Document document, string? ipAddress, string? ticket, EventTypes eventType, FlowActionService flowActionService, Guid? documentFileId = null, Guid? attachmentId = null)
        {
            // Details start as "ip:<address>" when an IP is given. Each extra marker is appended
            // with a '|', so an IP plus a file id gives "ip:<address>|documentfile:<id>".
            var agent = AgentIfAny();
            var details = !string.IsNullOrEmpty(ipAddress) ? "ip:" + ipAddress : null;
            // Anonymous actions may carry a ticket. If the ticket resolves to a user, that user is
            // credited and "|ticket" is added; a ticket that cannot be decoded is only logged, and
            // the event is still recorded without an agent.
            if (agent == null && ticket != null)
            {
                try
                {
                    agent = await flowActionService.GetActionUserFromTicketAsync(ticket, document);
                    details += "|ticket";
                }
                catch (Exception ex)
                {
                    logger.LogWarning(ex, "Could not decode ticket for document {DocumentId}", document.Id);
                }
            }
            if (documentFileId != null)
			{
				details += "|documentfile:" + documentFileId;
			}
			if (attachmentId != null)
			{
				details += "|attachment:" + attachmentId;
			}

            // AddEventAsync sets the context for the resolved agent; the save makes the event
            // permanent at once.
            await AddEventAsync(eventType, document, agent, details);
            await EntitiesRepository.SaveChangesAsync();
        }

        /// <summary>
        /// An application key bound to a subscription overrides the subscriptionId argument. If no
        /// subscription results, it throws; otherwise the caller must hold the permission there,
        /// and the id that was checked is returned.
        /// </summary>
        public async Task<Guid> ValidatePermissionForSubscriptionAsync(Guid? subscriptionId, ClaimsPrincipal user, Permissions permission)
        {
            // Subscription given by the agent key
            if (CurrentAgent is Application app)
            {
                if (app.SubscriptionId != null)
                {
                    subscriptionId = app.SubscriptionId.Value;
                }
            }
            if (subscriptionId == null)
            {
                throw exception.Api(MissingConfigSubscriptionOverride);
            }

            await authService.RequirePermissionAsync(user, new SubscriptionSpecifier(subscriptionId.Value), permission);

            return subscriptionId.Value;
        }

        #region Other service related methods
        /// <summary>
        /// Bulk-deletes the agent's folder accesses in that subscription directly in the database,
        /// without loading them; tracked entities are not updated.
        /// </summary>
        public async Task OnSubscriptionAccessRemovedAsync(Guid userId, Guid subscriptionId)
        {
            await EntitiesRepository.Context.FolderAccesses
                .Where(fa => fa.Folder.SubscriptionId == subscriptionId && fa.AgentId == userId)
                .ExecuteDeleteAsync();
        }
        #endregion

        /// <summary>
        /// Loads an entity for a given type and id. Documents and attachments include deleted rows,
        /// and subscriptions ignore query filters, so logged events can still resolve their
        /// targets. Types not listed here go to the base class.
        /// </summary>
        public async override Task<object?> GetEntityAsync(EntityTypes type, Guid id)
        {
            switch (type)
            {
                case EntityTypes.Document:
                    return await documentRepository.SelectByIdAsync(id, showDeleted: true);

                case EntityTypes.SignedDocument:
                    return await signedDocumentRepository.SelectByIdAsync(id);

                case EntityTypes.Observer:
                    return await observerRepository.SelectByIdAsync(id);

                case EntityTypes.Notification:
                    return await notificationRepository.SelectByIdAsync(id);

                case EntityTypes.Folder:
                    return await folderRepository.SelectByIdAsync(id);

                case EntityTypes.FolderAccess:
                    return await folderAccessRepository.SelectByIdAsync(id);

                case EntityTypes.DocumentUser:
                    return await documentUserRepository.SelectByIdAsync(id);

                case EntityTypes.Approver:
                    return await approverRepository.SelectByIdAsync(id);

                case EntityTypes.Signer:
                    return await signerRepository.SelectByIdAsync(id);

                case EntityTypes.SignRule:
                    return await signRuleRepository.SelectByIdAsync(id);

                case EntityTypes.SignRuleUser:
                    return await signRuleUserRepository.SelectByIdAsync(id);

                case EntityTypes.ApproverRule:
                    return await approverRuleRepository.SelectByIdAsync(id);

                case EntityTypes.ApproverRuleUser:
                    return await approverRuleUserRepository.SelectByIdAsync(id);

                case EntityTypes.Certificate:
                    return await certificateRepository.SelectByIdAsync(id);

                case EntityTypes.Setting:
                    return await settingRepository.SelectByIdAsync(id);

                case EntityTypes.Subscription:
                    return await subscriptionRepository.SelectByIdAsync(id, ignoreQueryFilters: true);

                // Invoices and terms-of-use versions have integer keys, so the Guid built by
                // IntToGuid in the event helpers is turned back with GuidToInt.
                case EntityTypes.Invoice:
                    return await invoiceRepository.SelectByIdAsync(GuidToInt(id));

                case EntityTypes.Attachment:
                    return await attachmentRepository.SelectByIdAsync(id, showDeleted: true);

                case EntityTypes.Receipt:
                    return await receiptRepository.SelectByIdAsync(id);

                case EntityTypes.TermsOfUse:
                    return await termsOfUseRepository.SelectVersionByIdAsync(GuidToInt(id));

                case EntityTypes.Meeting:
                    return await meetingRepository.SelectByIdAsync(id);

                case EntityTypes.DocumentFlow:
                    return await documentFlowRepository.GetAsync(id);

                case EntityTypes.SignatureImage:
                    return await signatureImageRepository.SelectByIdAsync(id);

                case EntityTypes.SignatureInitialsImage:
                    return await signatureInitialsImageRepository.SelectByIdAsync(id);

                case EntityTypes.BillingPlan:
                    return await billingPlanRepository.SelectByIdAsync(id);

                // This type is never loaded and always resolves to null.
                case EntityTypes.BlockedRecipient:
                    // now unused
                    return null;

                case EntityTypes.SecurityContext:
                    return await securityContextRepository.SelectByIdAsync(id);

                case EntityTypes.Template:
                    return await templateRepository.SelectByIdSimpleAsync(id);

                case EntityTypes.SubscriptionContact:
                    return await subscriptionContactRepository.SelectByIdAsync(id);

                default:
                    return await base.GetEntityAsync(type, id);
            }
        }


        /// <summary>
        /// Gives a label for a loaded entity of the given type; types not listed fall through to
        /// the base class.
        /// </summary>
        public override string GetName(EntityTypes type, Object entity)
        {
            switch (type)
            {
                case EntityTypes.Subscription:
                    Subscription subscription = (Subscription)entity;
                    // Prefers the alias, then the name; a subscription with neither is labeled
                    // with the localized PersonalAccount text filled with the owner's name.
                    return !string.IsNullOrEmpty(subscription.Alias) ? subscription.Alias : subscription.Name ?? String.Format(businessServiceLocalizer["PersonalAccount"], subscription.Owner?.Name);

                case EntityTypes.User:
                    return ((User)entity).Name;

                case EntityTypes.Application:
                    return ((Application)entity).Name;

                case EntityTypes.Invite:
                    return ((Invite<Subscription, Agent, SubscriptionAccess, AuthorizationData, RootAuthorizationData, EntityTypes, Roles, RootRoles>)entity).EmailAddress;

                case EntityTypes.Document:
                    return ((Document)entity).Name;

                case EntityTypes.SignedDocument:
                    return ((SignedDocument)entity).Document.Name;

                case EntityTypes.Folder:
                    return ((Folder)entity).Name;

                case EntityTypes.Setting:
                    return ((Setting)entity).Key;

                case EntityTypes.Invoice:
                    var invoice = entity as Invoice;
                    // Invoices are labeled with their month and year in English, built from the
                    // first day of the invoice month.
                    return new DateTime(invoice!.Year, invoice.Month, 1).ToString("MMMM yyy", new CultureInfo("en-US"));
                case EntityTypes.Attachment:
                    return ((Attachment)entity).Name;

                case EntityTypes.Receipt:
                    Receipt? receipt = entity as Receipt;
                    // Receipts use the issue date when present, else the creation date, in the
                    // same month-and-year English format.
                    return (receipt!.IssueDate ?? receipt.CreationDate).ToString("MMMM yyy", new CultureInfo("en-US"));

                case EntityTypes.TermsOfUse:
                    return ((TermsOfUseVersion)entity).Id.ToString();

                case EntityTypes.Meeting:
                    return ((Meeting)entity).Id.ToString();

                case EntityTypes.DocumentFlow:
                    return ((DocumentFlow)entity).Name;

                case EntityTypes.SignatureImage:
                    return ((SignatureImage)entity).Name;

                case EntityTypes.SignatureInitialsImage:
                    return ((SignatureInitialsImage)entity).Id.ToString();

                case EntityTypes.BillingPlan:
                    return ((BillingPlan)entity).Name;

                case EntityTypes.BlockedRecipient:
                    return ((BlockedRecipient)entity).Recipient;

                case EntityTypes.SecurityContext:
                    return ((SecurityContext)entity).Name;

                case EntityTypes.Template:
                    return ((Template)entity).Name;

                case EntityTypes.SubscriptionContact:
                    return ((SubscriptionContact)entity).Name;
            }

            return base.GetName(type, entity);
        }
    }
}
