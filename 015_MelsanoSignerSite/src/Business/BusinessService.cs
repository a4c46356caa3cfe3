/*
 * Extends the engine's generic business service with the signer site's rules: accessors for the
 * current agent, event-recording overloads, subscription and user creation and update, permission
 * checks layered over engine routes, a geolocation evidence policy, and lookup and naming of site
 * entities by type. Most methods read state the base keeps per request: Agent,
 * RequestSubscription, ModelErrors and the EntitiesRepository unit of work. Many helpers only
 * queue changes or events and rely on a later EntitiesRepository.SaveChangesAsync. User creation
 * and update also consult the Grant ID user service and the identifier scope configuration. The
 * external identifier value and the locally stored typed identifiers are kept in step on creation,
 * on update and on each OIDC sign-in. GetEntityAsync and GetName serve the engine's generic entity
 * handling and fall back to the base for types they do not list.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net.Mail;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Spa.Engine.Business;
using Microsoft.AspNetCore.Http;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore.Storage;
using Melsano.Signer.Site.Jobs;
using System.Linq.Expressions;
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Localization;
using Grant.Id.Client;
using Grant.Id.Api.Models;
using Grant.Id.Api.Applications;
using Melsano.Spa.Engine.ChildIntegration;
using System.Security.Cryptography.X509Certificates;
using Melsano.Pki;
using Melsano.Spa.Api.Authorization;
using Hangfire;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Api.Applications;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.ParentIntegration;
using Melsano.Signer.Site.Configuration;
using LinqKit;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Authorization;
using Melsano.Signer.Api.Authorization;
using Melsano.Signer.Api.Users;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Configuration;
using Melsano.Signer.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.EmailSender;
using Melsano.Commons.TrustArbitrator;
using Melsano.Signer.Api;
using Melsano.Signer.Api.TermsOfUse;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.Extensions.DependencyInjection;
using Swashbuckle.AspNetCore.Filters;
using Pky = Melsano.Pki;
using SubscriptionData = Melsano.Signer.Api.Subscriptions.SubscriptionData;
using UserModel = Melsano.Signer.Api.Users.UserModel;
using Certificate = Melsano.Signer.Site.Entities.Certificate;
using Newtonsoft.Json;
using RT.Comb;

namespace Melsano.Signer.Site.Business
{
    /// <summary>
    /// Binds the engine's generic service to the site's repository, context, entities, models and
    /// enums, so every base member works on the site's own types.
    /// </summary>
    public class BusinessService : EngineBusinessService<EntitiesRepository, AppDbContext, RoleAuthorizationService,
                            SubscriptionMapper, SubscriptionCache, MailFormatter, ModelConverter, ParentIntegrationHelper,
                            Entities.Subscription, Entities.Agent, Entities.User, Entities.Application, Entities.SubscriptionAccess, Entities.ApplicationKey, SubscriptionData, SubscriptionModel, UserData, UserModel,
                            AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel, EventTypes, EntityTypes, ErrorCodes, Roles, RootRoles, Permissions,
                            Melsano.Signer.Site.Classes.BlobStorageFolders>
    {
        private readonly ILogger<BusinessService> logger;
        private readonly ApproverRepository approverRepository;
        private readonly DocumentRepository documentRepository;
        private readonly SignerRepository signerRepository;
        private readonly SignRuleRepository signRuleRepository;
        private readonly ReceiptRepository receiptRepository;
        private readonly SignedDocumentRepository signedDocumentRepository;
        private readonly SignRuleUserRepository signRuleUserRepository;
        private readonly ObserverRepository observerRepository;
        private readonly DocumentUserRepository documentUserRepository;
        private readonly FolderAccessRepository folderAccessRepository;
        private readonly FolderRepository folderRepository;
        private readonly NotificationRepository notificationRepository;
        private readonly SettingRepository settingRepository;
        private readonly CertificateRepository certificateRepository;
        private readonly SubscriptionRepository subscriptionRepository;
        private readonly SubscriptionAccessRepository subscriptionAccessRepository;
        private readonly UserRepository userRepository;
        private readonly EntitiesRepository entitiesRepository;
        private readonly TermsOfUseRepository termsOfUseRepository;
        /// <summary>
        /// Builds the API exceptions thrown throughout, each keyed by an ErrorCodes value or a
        /// handler-supplied code.
        /// </summary>
        private readonly ExceptionBuilder exception;
        private readonly InvoiceRepository invoiceRepository;
        private readonly IOptions<AppGeneralConfig> appGeneralConfig;
        private readonly IOptions<ElectronicSignatureConfig> electronicSignatureConfig;
        private readonly IOptions<DigitalSignatureConfig> digitalSignatureConfig;
        private readonly AttachmentRepository attachmentRepository;
        private readonly MeetingRepository meetingRepository;
        private readonly DocumentFlowRepository documentFlowRepository;
        private readonly SignatureImageRepository signatureImageRepository;
        /// <summary>
        /// Gives the identifier handler for a type; the handler normalizes values and supplies the
        /// search predicate and the "already in use" error code.
        /// </summary>
        private readonly Services.IdentifierHandlers.IdentifierHandlerProvider identifierHandlerProvider;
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
        /// Holds the unwrapped OIDC settings; the base separately keeps the IOptions wrapper, read
        /// here as OidcConfig.Value.
        /// </summary>
        private readonly OidcConfig oidcConfig;
        private readonly IHttpContextAccessor httpContextAccessor;
        /// <summary>
        /// Decides whether identifiers are synced from Grant ID, which type is the default, whether
        /// values must be unique and whether a user may hold several identifiers.
        /// </summary>
        private readonly IOptions<IdentifierScopeConfig> identifierScopeConfig;
        private readonly ICombProvider combProvider;
        private readonly AppDbContext appDbContext;
        private readonly SubscriptionContactRepository subscriptionContactRepository;
        private readonly IOptions<SocialNameConfig> socialNameConfig;

        /// <summary>
        /// Passes the services the engine base needs up to it and stores the site-only ones, plus a
        /// few shared ones such as the logger and HTTP context accessor, in fields of its own.
        /// </summary>
        public BusinessService(
            ILogger<BusinessService> logger,
            IApiKeyHasher apiKeyHasher,
            IOptions<OidcConfig> oidcConfig,
            IOptions<EmailConfig> emailConfigAccessor,
            SubscriptionCache subscriptionCache,
            [EngineMailFormatterProvider]
            MailFormatter mailFormatter,
            IMailSender mailSender,
            IOptions<GeneralConfig> generalConfig,
            ParentIntegrationHelper parentIntegrationHelper,
            ModelConverter modelConverter,
            [EngineBlobStorageProvider]
            BlobStorage blobStorage,
            ApproverRepository approverRepository,
            DocumentRepository documentRepository,
            SignerRepository signerRepository,
            SignRuleRepository signRuleRepository,
            ReceiptRepository receiptRepository,
            SignedDocumentRepository signedDocumentRepository,
            SignRuleUserRepository signRuleUserRepository,
            ObserverRepository observerRepository,
            DocumentUserRepository documentUserRepository,
            FolderAccessRepository folderAccessRepository,
            FolderRepository folderRepository,
            NotificationRepository notificationRepository,
            SettingRepository settingRepository,
            CertificateRepository certificateRepository,
            SubscriptionRepository subscriptionRepository,
            SubscriptionAccessRepository subscriptionAccessRepository,
            UserRepository userRepository,
            EntitiesRepository entitiesRepository,
            TermsOfUseRepository termsOfUseRepository,
            RoleAuthorizationService roleAuthorizationService,
            IChildMapperProvider<SubscriptionModel, SubscriptionAccessModel, UserModel, Roles, RootRoles> childRoleMapperProvider,
            IGrantIdUserService grantIdUserService,
            ExceptionBuilder exception,
            InvoiceRepository invoiceRepository,
            IStringLocalizerHelper stringLocalizerHelper,
            IOptions<AppGeneralConfig> appGeneralConfig,
            IOptions<ElectronicSignatureConfig> electronicSignatureConfig,
            IOptions<DigitalSignatureConfig> digitalSignatureConfig,
            AttachmentRepository attachmentRepository,
            MeetingRepository meetingRepository,
            DocumentFlowRepository documentFlowRepository,
            SignatureImageRepository signatureImageRepository,
            Services.IdentifierHandlers.IdentifierHandlerProvider identifierHandlerProvider,
            BillingPlanRepository billingPlanRepository,
            SignatureInitialsImageRepository signatureInitialsImagesRepository,
            SecurityContextRepository securityContextRepository,
            IStringLocalizer<BusinessService> businessServiceLocalizer,
            IAuthorizationService authService,
            TemplateRepository templateRepository,
            IJobScheduler jobScheduler,
            IHttpContextAccessor httpContextAccessor,
            Business.Repositories.ApproverRuleRepository approverRuleRepository,
            Business.Repositories.ApproverRuleUserRepository approverRuleUserRepository,
            IOptions<IdentifierScopeConfig> identifierScopeConfig,
            ICombProvider combProvider,
            AppDbContext appDbContext,
            SubscriptionContactRepository subscriptionContactRepository,
            IOptions<SocialNameConfig> socialNameConfig) : base(
                entitiesRepository,
                logger,
                apiKeyHasher,
                oidcConfig,
                emailConfigAccessor,
                subscriptionCache,
                mailFormatter,
                mailSender,
                generalConfig,
                parentIntegrationHelper,
                modelConverter,
                blobStorage,
                roleAuthorizationService,
                childRoleMapperProvider,
                grantIdUserService,
                stringLocalizerHelper,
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
            this.electronicSignatureConfig = electronicSignatureConfig;
            this.digitalSignatureConfig = digitalSignatureConfig;
            this.attachmentRepository = attachmentRepository;
            this.meetingRepository = meetingRepository;
            this.documentFlowRepository = documentFlowRepository;
            this.signatureImageRepository = signatureImageRepository;
            this.identifierHandlerProvider = identifierHandlerProvider;
            this.billingPlanRepository = billingPlanRepository;
            // The parameter is named signatureInitialsImagesRepository, with an extra "s", but it
            // fills the signatureInitialsImageRepository field.
            this.signatureInitialsImageRepository = signatureInitialsImagesRepository;
            this.securityContextRepository = securityContextRepository;
            this.businessServiceLocalizer = businessServiceLocalizer;
            this.authService = authService;
            this.templateRepository = templateRepository;
            this.jobScheduler = jobScheduler;
            this.approverRuleRepository = approverRuleRepository;
            this.approverRuleUserRepository = approverRuleUserRepository;
            this.socialNameConfig = socialNameConfig;
            // Unwrapped once here, so later reads use the settings as they stood when this
            // instance was built.
            this.oidcConfig = oidcConfig.Value;
            this.httpContextAccessor = httpContextAccessor;
            this.identifierScopeConfig = identifierScopeConfig;
            this.combProvider = combProvider;
            this.appDbContext = appDbContext;
            this.subscriptionContactRepository = subscriptionContactRepository;
        }

        /// <summary>
        /// Makes the base's general configuration readable to callers outside the class hierarchy.
        /// </summary>
        public IOptions<GeneralConfig> GeneralConfig => base.GeneralConfig;

        /// <summary>
        /// Returns the base Agent as it is, with no null check; code that may run without an
        /// authenticated agent should use AgentIfAny instead.
        /// </summary>
        public Entities.Agent CurrentAgent
        {
            get
            {
                return Agent;
            }
        }

        public Entities.Agent? AgentIfAny()
        {
            if (Agent == null) return null;
            return CurrentAgent;
        }

        /// <summary>
        /// With no agent, Agent?.Type is null, the type test fails and the result is false, so the
        /// cast never runs on a null agent or on an application.
        /// </summary>
        public bool AgentIsUserAndHasId(Guid userId)
        {
            return Agent?.Type == Melsano.Spa.Api.AgentTypes.User && ((User)Agent).Id == userId;
        }

        /// <summary>
        /// A plain cast, so it throws InvalidCastException when the agent is a user;
        /// ApplicationAgent gives an API error in that case instead.
        /// </summary>
        public Entities.Application CurrentApplication
        {
            get
            {
                return (Entities.Application)Agent;
            }
        }
        /// <summary>
        /// Delegates to the base's GetUserAgent; UserAgentIfAny adds only the null guard in front
        /// of it.
        /// </summary>
        public Entities.User UserAgent()
        {
            return GetUserAgent();
        }
        public Entities.User? UserAgentIfAny()
        {
            if (Agent == null) return null;
            return GetUserAgent();
        }
        /// <summary>
        /// Null when there is no agent or the agent is an application, so callers can tell "no
        /// user" apart from a user id.
        /// </summary>
        public Guid? AgentUserIdIfAny()
        {
            if (Agent?.Type != Melsano.Spa.Api.AgentTypes.User) return null;
            return ((Entities.User)Agent).Id;
        }
        /// <summary>
        /// The mirror of AgentUserIdIfAny: null unless the agent is an application.
        /// </summary>
        public Guid? AgentApplicationIdIfAny()
        {
            if (Agent?.Type != Melsano.Spa.Api.AgentTypes.Application) return null;
            return ((Entities.Application)Agent).Id;
        }

        /// <summary>
        /// Exposes the base's model-error map, keyed by property name, so callers can read errors
        /// gathered by AddModelError and AddIndexedModelError.
        /// </summary>
        public Dictionary<string, List<string>> ValidationErrors => ModelErrors;

        /// <summary>
        /// Public wrapper that lets callers outside the hierarchy run the base's check that the
        /// request names a normal subscription.
        /// </summary>
        public void EnsureNormalSubscriptionSpecified()
        {
            base.EnsureNormalSubscriptionSpecified();
        }

        public SubscriptionSpecifier? RequestSubscription => base.RequestSubscription;

        /// <summary>
        /// Rejects a user agent with the UserIsNotAnApplication API error rather than letting the
        /// cast below fail.
        /// </summary>
        public Melsano.Signer.Site.Entities.Application ApplicationAgent()
        {
            if (Agent.Type != Melsano.Spa.Api.AgentTypes.Application) throw exception.Api(ErrorCodes.UserIsNotAnApplication);

            return (Melsano.Signer.Site.Entities.Application)Agent;
        }

        /// <summary>
        /// An application bound to one subscription always acts in it; an unbound application must
        /// name a normal subscription in the request, and that id is used.
        /// </summary>
        public Guid ApplicationSubscriptionId()
        {
            var app = ApplicationAgent();
            Guid subscriptionId;
            if (app.SubscriptionId != null) subscriptionId = app.SubscriptionId.Value;
            else
            {
                // Throws unless a normal subscription was given, which is what makes the
                // null-forgiving read on the next line hold.
                EnsureNormalSubscriptionSpecified();
                subscriptionId = RequestSubscription!.Value.NormalSubscriptionId;
            }
            return subscriptionId;
        }

        /// <summary>
        /// Reads the first four bytes of the Guid as an int; it reverses IntToGuid, so IntToGuid(5)
        /// yields 00000005-0000-0000-0000-000000000000 and that Guid maps back to 5, while the
        /// other twelve bytes of any Guid are ignored.
        /// </summary>
        public int GuidToInt(Guid guid)
        {
            byte[] intBytes = guid.ToByteArray();
            return BitConverter.ToInt32(intBytes, 0);
        }

        /// <summary>
        /// Packs an int into the first four bytes of an otherwise zero Guid, so int-keyed entities
        /// such as invoices and terms-of-use versions can travel through Guid-typed event and
        /// lookup paths.
        /// </summary>
        public Guid IntToGuid(int i)
        {
            byte[] guidBytes = new byte[16];
            BitConverter.GetBytes(i).CopyTo(guidBytes, 0);
            return new Guid(guidBytes);
        }

        /// <summary>
        /// Int-keyed entities are converted here; GetEntityAsync applies GuidToInt to get the
        /// original id back.
        /// </summary>
        public void AddEntityEvent(EventTypes type, EntityTypes entityType, int entityId, SubscriptionSpecifier subscription, string? details = null)
            => AddEntityEvent(type, entityType, IntToGuid(entityId), subscription, details);

        public void AddEntityEvent(EventTypes type, EntityTypes entityType, Guid entityId, SubscriptionSpecifier subscription, string? details = null)
            => AddEvent(type, entityType, entityId, subscription, details);

        /// <summary>
        /// Document events are filed under the document's own subscription, not the request's.
        /// </summary>
        public void AddEvent(EventTypes type, Entities.Document doc, string? details = null)
            => AddEntityEvent(type, EntityTypes.Document, doc.Id, doc.SubscriptionSpecifier, details);

        /// <summary>
        /// Calls InitializeAsync with the given agent and the document's subscription before
        /// recording, so the event is attributed to that agent even when the request itself carried
        /// none.
        /// </summary>
        public async Task AddEventAsync(EventTypes type, Entities.Document doc, Agent agent, string? details = null)
        {
            await InitializeAsync(agent, doc.SubscriptionSpecifier);
            AddEvent(type, EntityTypes.Document, doc.Id, doc.SubscriptionSpecifier, details);
        }

        public void AddEvent(EventTypes type, Entities.Attachment attachment, Guid subscriptionId, string? details = null)
            => AddEntityEvent(type, EntityTypes.Attachment, attachment.Id, new SubscriptionSpecifier(subscriptionId), details);

        /// <summary>
        /// Takes the raw int id of a terms-of-use version and an explicit subscription, unlike the
        /// overload below, which records under the root.
        /// </summary>
        public void AddEvent(EventTypes type, int termOfUseVersionId, Guid subscriptionId, string? details = null)
            => AddEntityEvent(type, EntityTypes.TermsOfUseVersion, termOfUseVersionId, new SubscriptionSpecifier(subscriptionId), details);

        /// <summary>
        /// Terms-of-use versions belong to the installation, so their events are always recorded
        /// under the root subscription.
        /// </summary>
        public void AddEvent(EventTypes type, TermsOfUseVersion termsVersion, string? details = null)
            => AddEntityEvent(type, EntityTypes.TermsOfUseVersion, termsVersion.Id, SubscriptionSpecifier.Root, details);

        public void AddEvent(EventTypes type, Folder folder, string? details = null)
            => AddEntityEvent(type, EntityTypes.Folder, folder.Id, folder.SubscriptionSpecifier, details);

        public void AddEvent(EventTypes type, DocumentFlow flow, string? details = null)
            => AddEntityEvent(type, EntityTypes.DocumentFlow, flow.Id, flow.SubscriptionSpecifier, details);

        /// <summary>
        /// A separate name instead of another AddEvent overload; the event is filed under the
        /// subscription it concerns.
        /// </summary>
        public void AddSubEvent(EventTypes type, Entities.Subscription subscription, string? details = null)
            => AddEntityEvent(type, EntityTypes.Subscription, subscription.Id, new SubscriptionSpecifier(subscription.Id), details);

        /// <summary>
        /// Signature images, initials images, certificates and billing plans record under the root
        /// subscription, apart from the billing-plan overload that takes a subscription.
        /// </summary>
        public void AddEvent(EventTypes type, SignatureImage image, string? details = null)
            => AddEvent(type, EntityTypes.SignatureImage, image.Id, SubscriptionSpecifier.Root, details);

        public void AddEvent(EventTypes type, SignatureInitialsImage image, string? details = null)
            => AddEvent(type, EntityTypes.SignatureInitialsImage, image.Id, SubscriptionSpecifier.Root, details);

        public void AddEvent(EventTypes type, Certificate certificate, string? details = null)
            => AddEvent(type, EntityTypes.Certificate, certificate.Id, SubscriptionSpecifier.Root, details);

        public void AddEvent(EventTypes type, Entities.BillingPlan billingPlan, string? details = null)
            => AddEvent(type, EntityTypes.BillingPlan, billingPlan.Id, SubscriptionSpecifier.Root, details);

        /// <summary>
        /// Records a billing-plan event under a given subscription instead of the root, for changes
        /// that tie the plan to that subscription.
        /// </summary>
        public void AddEvent(EventTypes type, Entities.BillingPlan billingPlan, Entities.Subscription subscription, string? details = null)
            => AddEvent(type, EntityTypes.BillingPlan, billingPlan.Id, new SubscriptionSpecifier(subscription.Id), details);

        public void AddEvent(EventTypes type, Entities.SecurityContext securityContext, string? details = null)
            => AddEvent(type, EntityTypes.SecurityContext, securityContext.Id, SubscriptionSpecifier.Root, details);

        /// <summary>
        /// Templates and subscription contacts record under the subscription each entity itself
        /// carries.
        /// </summary>
        public void AddEvent(EventTypes type, Entities.Template template, string? details = null)
            => AddEvent(type, EntityTypes.Template, template.Id, template.SubscriptionSpecifier, details);

        public void AddEvent(EventTypes type, Entities.SubscriptionContact subscriptionContact, string? details = null)
            => AddEvent(type, EntityTypes.SubscriptionContact, subscriptionContact.Id, subscriptionContact.SubscriptionSpecifier, details);

        /// <summary>
        /// Both dates are read from the local clock at this point; nothing is saved here, because
        /// the base persists the subscription afterwards.
        /// </summary>
        public override Task CreateSubscriptionBeforeSaveChangesAsync(SubscriptionData data, Entities.Subscription sub)
        {
            sub.Identifier = data.Identifier;
            sub.CreationDate = DateTimeOffset.Now;
            sub.UpdateDate = DateTimeOffset.Now;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only UpdateDate moves; CreationDate keeps its original value.
        /// </summary>
        public override Task UpdateSubscriptionBeforeSaveChangesAsync(Entities.Subscription sub, SubscriptionData data)
        {
            sub.Identifier = data.Identifier;
            sub.UpdateDate = DateTimeOffset.Now;
            return Task.CompletedTask;
        }

        /// <summary>
        /// On first registration, a non-empty claim named by CpfClaim becomes the user's identifier
        /// as received, with no normalization, unless Grant ID identifier sync is disabled.
        /// </summary>
        public override async Task RegisterUserBeforeSaveChangesAsync(ClaimsPrincipal userIdentity, Entities.User user)
        {
            if (!identifierScopeConfig.Value.DisableGrantIdIdentifierSync)
            {
                var cpfClaim = userIdentity.FindFirst(OidcConfig.Value.CpfClaim);
                if (!string.IsNullOrEmpty(cpfClaim?.Value))
                {
                    user.Identifier = cpfClaim.Value;
                }
            }

            // Queued in the same unit of work as the new user, so the base's save persists both.
            await CreateUserPersonalSubscriptionAsync(user);
        }

        #region create objects

        /// <summary>
        /// An empty GrantAppId is turned into null, so the base stores no Grant application id
        /// rather than an empty string.
        /// </summary>
        public override Task<Entities.Application> CreateApplicationAsync(ApplicationData<AuthorizationData, RootAuthorizationData, Roles, RootRoles> data)
        {
            if (string.IsNullOrEmpty(data.RootAuthorizationData.GrantAppId)) data.RootAuthorizationData.GrantAppId = null;

            return base.CreateApplicationAsync(data);
        }

        /// <summary>
        /// Chooses the user's main identifier, enforces the identifier rules, records typed
        /// identifiers, and creates the user with a personal subscription in one save.
        /// </summary>
        public override async Task<User> CreateUserAsync(UserData data)
        {
            // Stays null when sync is disabled; only then may the request's own identifier become
            // the main one.
            string? grantIdentifier = null;

            if (!identifierScopeConfig.Value.DisableGrantIdIdentifierSync)
            {
                // When CpfClaim is "preferred_username", the Grant ID username is itself the
                // identifier; otherwise the first claim whose name matches CpfClaim, ignoring
                // case, supplies it.
                if (OidcConfig.Value.CpfClaim
                    .Equals("preferred_username", StringComparison.InvariantCultureIgnoreCase))
                {
                    var grantUser = await GrantIdUserService.GetUserAsync(data.Subject);
                    grantIdentifier = grantUser.Username;
                }
                else
                {
                    var grantClaims = await GrantIdUserService.GetUserClaimsAsync(data.Subject);
                    grantIdentifier = grantClaims
                        .FirstOrDefault(c => OidcConfig.Value.CpfClaim
                            .Equals(c.Name, StringComparison.InvariantCultureIgnoreCase))?.Value;
                }
            }

            // Normalized by the handler for the given type; with no type, the raw value passes
            // through unchanged.
            string? normalizedDataIdentifier = data.IdentifierType != null
                ? identifierHandlerProvider.GetHandlerOfType(data.IdentifierType).NormalizeIdentifier(data.Identifier)
                : data.Identifier;

            // The Grant value wins when present; otherwise the request's normalized identifier is
            // used only if sync is disabled and its type is the default. For example, with sync
            // enabled and no Grant claim, identifier ends up null even when the request carried
            // one.
            string? identifier = grantIdentifier?.NonEmptyOrNull()
                                 ?? (
                                     identifierScopeConfig.Value.DisableGrantIdIdentifierSync &&
                                     data.IdentifierType == identifierScopeConfig.Value.GetDefaultIdentifierType()
                                         ? normalizedDataIdentifier.NonEmptyOrNull()
                                         : null
                                 );

            // Runs before anything is added to the repository, so a missing identifier leaves no
            // half-built user behind.
            ensureIdentifierIsInformed(data, identifier);

            // Root roles in the request are honoured only when the request targets the root
            // subscription; anywhere else the user starts with none.
            var user = new User
            {
                Id = Guid.NewGuid(),
                EmailAddress = data.EmailAddress,
                Name = data.Name,
                Subject = data.Subject,
                Phone = data.Phone,
                Identifier = identifier,
                RootRoles = RequestSubscription?.IsRoot == true ? (data.RootAuthorizationData.Roles ?? new List<RootRoles>()) : new List<RootRoles>(),
                AppSubscriptions = new List<Entities.SubscriptionAccess>(),
                CreatedBySubscriptionId = data.CreatedBySubscriptionId,
            };

            // A typed identifier from the request is stored in normalized form, and the uniqueness
            // check uses that same normalized value, so differently formatted copies of one value
            // collide.
            if (!string.IsNullOrWhiteSpace(data.Identifier) && data.IdentifierType != null)
            {
                var idHandler = identifierHandlerProvider.GetHandlerOfType(data.IdentifierType);

                // Uniqueness is enforced only for types whose configured mode says so; for other
                // types duplicates are accepted.
                if (
                    identifierScopeConfig.Value.GetModeForType(data.IdentifierType.Value).IsUnique()
                    && await userRepository.IsIdentifierUsedAsync(normalizedDataIdentifier!, data.IdentifierType.Value)
                )
                {
                    throw exception.Api(
                        idHandler.IdentifierAlreadyBeingUsedCode,
                        new { Identifier = data.Identifier }
                    );
                }

                userRepository.AddNewIdentifier(user, data.IdentifierType.Value, normalizedDataIdentifier!);
            }

            // The Grant identifier is also stored as a typed identifier of the default type,
            // unless the request's type already is the default; in that case only the request's
            // value was stored above.
            if (!string.IsNullOrEmpty(grantIdentifier))
            {
                var grantIdType = identifierScopeConfig.Value.GetDefaultIdentifierType();

                if (data.IdentifierType != grantIdType)
                {
                    var idHandler = identifierHandlerProvider.GetHandlerOfType(grantIdType);
                    var normalized = idHandler.NormalizeIdentifier(grantIdentifier);

                    if (
                        identifierScopeConfig.Value.GetModeForType(grantIdType).IsUnique()
                        && await userRepository.IsIdentifierUsedAsync(normalized, grantIdType)
                    )
                    {
                        throw exception.Api(
                            idHandler.IdentifierAlreadyBeingUsedCode,
                            new { Identifier = grantIdentifier }
                        );
                    }

                    userRepository.AddNewIdentifier(user, grantIdType, normalized);
                }
            }

            // Order matters: the user, its creation event (under root) and its personal
            // subscription are all queued before the single save, so they persist together.
            EntitiesRepository.AddEntity(user);
            AddEvent(EventTypes.UserCreated, EntityTypes.User, user.Id, SubscriptionSpecifier.Root);
            await CreateUserPersonalSubscriptionAsync(user);
            await EntitiesRepository.SaveChangesAsync();
            return user;
        }

        /// <summary>
        /// Throws IdentifierMissingOnCreateUser when configuration needs an identifier and none was
        /// chosen. With multiple identifiers per user, a request-supplied identifier of any type is
        /// enough; otherwise only the chosen main identifier counts.
        /// </summary>
        private void ensureIdentifierIsInformed(UserData data, string? defaultIdentifier)
        {
            var config = identifierScopeConfig.Value;

            // For example, with multiple identifiers disabled, sync on and no Grant claim, a
            // request that carries an identifier still fails whenever
            // IsIdentifierValueRequired(null) is true.
            var shouldError = config.EnableMultipleIdentifiersPerUser
                ? config.IsAtLeastOneIdentifierRequired() &&
                    string.IsNullOrEmpty(defaultIdentifier) &&
                    string.IsNullOrEmpty(data.Identifier)
                : config.IsIdentifierValueRequired(null) && string.IsNullOrEmpty(defaultIdentifier);

            if (!shouldError)
                return;

            logger.LogWarning(
                "No identifier was informed for user {Subject} and the configuration requires one",
                data.Subject
            );

            throw exception.Api(ErrorCodes.IdentifierMissingOnCreateUser);
        }

        /// <summary>
        /// Queues a personal subscription unless the user already has one; nothing is saved here,
        /// so the caller's save persists it.
        /// </summary>
        public async Task CreateUserPersonalSubscriptionAsync(User user)
        {
            // Guarantees a non-null collection for later code that reads the user's subscription
            // accesses.
            user.AppSubscriptions ??= new List<SubscriptionAccess>();

            // For a user not yet saved the lookup finds nothing stored, so creation proceeds; for
            // an existing user a second call only logs a warning.
            var personal = await userRepository.GetUserPersonalSubscriptionAsync(user.Id);
            if (personal != null)
            {
                logger.LogWarning($"The user {user.Id} already has a personal subscription");
                return;
            }

            this.subscriptionRepository.CreatePersonal(user.Id);
        }

        /// <summary>
        /// Requires a normal subscription in the request and valid authorization data before
        /// changing the agent's roles there.
        /// </summary>
        public override async Task UpdateSubscriptionAccessAsync(Agent agent, AuthorizationData data)
        {
            EnsureNormalSubscriptionSpecified();
            EnsureAuthorizationDataIsValid(data);

            var normalSubscription = await subscriptionRepository.SelectByIdAsync(RequestSubscription!.Value.NormalSubscriptionId!, false, false);
            // Subscriptions with an owner are personal; their access cannot be edited through this
            // route.
            if (normalSubscription!.OwnerId != null) throw exception.Api(ErrorCodes.IncorrectSubscriptionForOperation);

            // Roles are asserted non-null on the strength of the EnsureAuthorizationDataIsValid
            // check above.
            await UpdateSubscriptionAccessAsync(agent, normalSubscription, data.Roles!);
        }

        /// <summary>
        /// Sets an agent's roles in a shared subscription, creating the access record when missing
        /// and clearing folder accesses when no roles remain.
        /// </summary>
        public async Task UpdateSubscriptionAccessAsync(Agent agent, Entities.Subscription subscription, IEnumerable<Roles> roles, bool allowRemoveLastAdmin = false)
        {
            // Keeps the current user from dropping their own Administrator role when no other
            // administrator would be left. For example, with admins A (current) and B, A may drop
            // it because the count excluding A is 1; if A is the only one, the count is 0 and the
            // call throws.
            if (!allowRemoveLastAdmin && agent.Id == CurrentAgent.Id && !roles.Contains(Roles.Administrator))
            {
                var adminCounter = await subscriptionAccessRepository.CountAdministratorsAsync(subscription.Id, UserAgent().Id);
                if (adminCounter == 0)
                {
                    throw exception.Api(ErrorCodes.LastAdministratorRemoved);
                }
            }

            // Checked here again because callers can reach this overload directly, without going
            // through the route above.
            if (subscription.OwnerId != null) throw exception.Api(ErrorCodes.CannotSetSubscriptionAccessOfPrivateSubscriptions);

            // Wraps the access lookup, create or update, folder-access cleanup and save, so they
            // commit or fail together.
            IDbContextTransaction transaction = await EntitiesRepository.BeginTransactionAsync();
            using (transaction)
            {
                var subAccess = await subscriptionAccessRepository.SelectBySubscriptionAndUserIdAsync(subscription.Id, agent.Id);

                // An access record left with no roles is kept, not deleted; only its folder
                // accesses go.
                if (subAccess == null) subAccess = subscriptionAccessRepository.Create(subscription, agent.Id, roles);
                else subAccess.Roles = roles;

                // OnSubscriptionAccessRemovedAsync deletes in the database immediately rather than
                // at SaveChangesAsync.
                if (!subAccess.Roles.Any())
                    await OnSubscriptionAccessRemovedAsync(agent.Id, subscription.Id);

                // The grant event is recorded even when roles are empty, and its details list the
                // roles that were set.
                AddEvent(EventTypes.UserRoleGranted, agent.EntityType, agent.Id, new SubscriptionSpecifier(subscription.Id), $"Granted roles: {Melsano.Spa.Api.EnumFlags.JoinAsString(roles)}");

                await EntitiesRepository.SaveChangesAsync();

                await transaction.CommitAsync();

                // Enqueued only after the commit, so the background job reads the new roles;
                // applications get no such job.
                if (agent is User)
                {
                    jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateSubscriptionAccess(subscription.Id, agent.Id, JobCancellationToken.Null));
                }
            }
        }

        #endregion create objects

        /// <summary>
        /// Records a "&lt;property&gt; is required" error under the model name and item index
        /// given.
        /// </summary>
        public void AddIndexedRequiredProperty(string model, int index, string property)
        {
            AddIndexedModelError(model, index, property, property + " is required");
        }

        public void AddRequiredPropertyModelError(string property)
        {
            AddModelError(property, property + " is required");
        }

        /// <summary>
        /// Empties the shared error map, so errors from an earlier validation do not leak into the
        /// next.
        /// </summary>
        public void ClearModelErrors()
        {
            ModelErrors.Clear();
        }

        /// <summary>
        /// Copies only the name and identifier; dates are set in the before-save hooks above.
        /// </summary>
        protected override void FillSubscriptionFromData(Entities.Subscription sub, SubscriptionData data)
        {
            sub.Name = data.Name;
            sub.Identifier = data.Identifier;
        }

        protected override Entities.Subscription CreateInstanceFromSubscriptionData(SubscriptionData data)
        {
            var subscription = new Entities.Subscription();
            FillSubscriptionFromData(subscription, data);
            return subscription;
        }

        /// <summary>
        /// Builds the user query behind the base's user listing, with each user's subscription
        /// accesses loaded.
        /// </summary>
        protected override IQueryable<User> FilterSubscription(bool globalSearch)
        {
            IQueryable<User> users = EntitiesRepository.Users.Include(u => u.AppSubscriptions)
                            .ThenInclude(sa => sa.Subscription);

            // With no request subscription, or with a global search, all users are returned. At
            // root, only users holding any root role; elsewhere, only users whose access to that
            // subscription has a non-zero role set.
            if(RequestSubscription.HasValue && !globalSearch)
            {
                if (RequestSubscription.Value.IsRoot)
                    users = users.Where(u => u.RootRoleFlags != 0);
                else
                    users = users.Where(u => u.AppSubscriptions.Any(sa => sa.SubscriptionId == RequestSubscription.Value.DbSubscriptionId
                                                && sa.RoleFlags != 0));
            }
            return users;
        }

        /// <summary>
        /// With parent integration on, the listing is delegated entirely to the parent and none of
        /// the filtering below applies.
        /// </summary>
        public override async Task<PaginatedSearchResponse<UserModel>> GetUsersAsync(PaginatedSearchParams parameters, bool globalSearch)
        {
            if(ParentIntegrationHelper.IsIntegrationEnabled())
                return await ParentIntegrationHelper.GetUsersAsync(RequestSubscription, parameters);    

            var query = FilterSubscription(globalSearch);
            if(!string.IsNullOrEmpty(parameters.Q))
            {
                var identifierPredicate = identifierHandlerProvider.SearchableIdentifierMatcher(parameters.Q);
                // Read into a local so the query gets a plain boolean, and social names are
                // searched only when that feature is on.
                var searchSocialName = socialNameConfig.Value.Enabled;

                // Matches the text against name, social name, email address, or the identifier
                // predicate from the handler provider.
                query = query.Where(PredicateBuilder.New<User>(u => u.Name.Contains(parameters.Q) || (searchSocialName && u.SocialName.Contains(parameters.Q)) || u.EmailAddress.Contains(parameters.Q))
                    .Or(identifierPredicate));
            }                

            query = query.OrderBy(u => u.Name, parameters.Order);

            // Offset and limit page the sorted query in the database.
            var users = await query.Skip(parameters.Offset)
                .Take(parameters.Limit)
                .ToListAsync();

            // Personal subscriptions are removed from each loaded user's access list in memory, so
            // they never reach the models.
            users.ForEach(u => u.AppSubscriptions.RemoveAll(s => s.Subscription.OwnerId != null));

            List<UserModel> models = new List<UserModel>();
            foreach (var user in users)
            {
                // GetAgentSubscriptionsAsync is awaited once per user in turn, so each page costs
                // one extra call per user.
                models.Add(ModelConverter.ToModel(
                    user,
                    RequestSubscription,
                    await GetAgentSubscriptionsAsync(user)
                    ));
            }

            // TotalCount runs a second count over the filtered but unpaged query.
            return new PaginatedSearchResponse<UserModel>
            {
                Items = models,
                TotalCount = await query.CountAsync()
            };
        }

        /// <summary>
        /// GET api/subscriptions: every subscription of the installation for the root Admin (ManageSubscription),
        /// else the subscriptions the caller views (the engine's View is also the site's document view).
        /// </summary>
        public override async Task<List<Entities.Subscription>> GetSubscriptionsAsync()
        {
            // With no HTTP user, the engine's list is returned unfiltered, the same as for a
            // holder of ManageSubscription over all subscriptions.
            var user = httpContextAccessor.HttpContext?.User;
            if (user == null || RoleAuthorizationService.GetSubscriptionScope(user, Permissions.ManageSubscription).All) return await base.GetSubscriptionsAsync();
            var ids = RoleAuthorizationService.GetOrganizationRolesScope(user, Permissions.View).SubscriptionIds;
            return await EntitiesRepository.Subscriptions.Where(s => ids.Contains(s.Id)).ToListAsync();
        }

        /// <summary>
        /// PUT api/subscriptions/{id}: the engine's Edit there is also the site's document edit every member holds, so
        /// the update asks for the root Admin's ManageSubscription (subscriptions are updated installation-wide).
        /// </summary>
        public override async Task<Entities.Subscription> UpdateSubscriptionAsync(Entities.Subscription sub, SubscriptionData data)
        {
            // The root ManageSubscription check runs before the base update, so the update happens
            // only if that check passes.
            await authService.RequirePermissionAsync(httpContextAccessor.HttpContext!.User, SubscriptionSpecifier.Root, Permissions.ManageSubscription);
            return await base.UpdateSubscriptionAsync(sub, data);
        }

        /// <summary>
        /// PUT api/agents/{id}/lock-status checks the same Edit: locking an agent is the root Admin's, as the
        /// subscription update.
        /// </summary>
        public override async Task UpdateAgentLockStatusAsync(Entities.Agent agent, Melsano.Spa.Api.Agents.UpdateAgentLockStatusRequest request)
        {
            // Same root ManageSubscription check as the subscription update, applied before the
            // lock status changes.
            await authService.RequirePermissionAsync(httpContextAccessor.HttpContext!.User, SubscriptionSpecifier.Root, Permissions.ManageSubscription);
            await base.UpdateAgentLockStatusAsync(agent, request);
        }

        /// <summary>
        /// The engine's invite routes (create, read, e-mail, claim code, change, delete, fulfill) check its View,
        /// which is also the site's document view every member holds: an invite, which grants its roles, is the
        /// member update's (ManageInvites, the organization administrator's).
        /// </summary>
        public override async Task<Invite<Entities.Subscription, Entities.Agent, Entities.SubscriptionAccess, AuthorizationData, RootAuthorizationData, EntityTypes, Roles, RootRoles>> CreateInviteAsync(
            Melsano.Spa.Api.Invites.CreateInviteRequest<AuthorizationData, RootAuthorizationData, Roles, RootRoles> request)
        {
            // Checked against the request's subscription, or against the root when the request
            // names none.
            await authService.RequirePermissionAsync(httpContextAccessor.HttpContext!.User, RequestSubscription ?? SubscriptionSpecifier.Root, Permissions.ManageInvites);
            return await base.CreateInviteAsync(request);
        }

        public override async Task<Invite<Entities.Subscription, Entities.Agent, Entities.SubscriptionAccess, AuthorizationData, RootAuthorizationData, EntityTypes, Roles, RootRoles>> GetInviteAsync(Guid id)
        {
            // The invite is loaded first so the permission can be checked against the invite
            // itself; an unknown id is handled by the base.
            var invite = await base.GetInviteAsync(id);
            await authService.RequirePermissionAsync(httpContextAccessor.HttpContext!.User, invite, Permissions.ManageInvites);
            return invite;
        }

        /// <summary>
        /// Uses the request's subscription as the context for parent-integration data.
        /// </summary>
        public override async Task<User?> GetUserAsync(Guid id)
        {
            return await GetUserAsync(id, this.RequestSubscription);
        }

        public async Task<User?> GetUserAsync(Guid id, SubscriptionSpecifier? subSpecifier)
        {
            // An unknown id raises AgentNotFound, as the engine's GetUserAsync does: its callers
            // use the user without a null check.
            var user = await EntitiesRepository.Users.Include(u => u.AppSubscriptions)
                            .ThenInclude(sa => sa.Subscription)
                            .FirstOrDefaultAsync(u => u.Id == id)
                            ?? throw exception.Api(ErrorCodes.AgentNotFound);

            // With parent integration on, parent-side info for the given subscription is added;
            // otherwise accesses to personal subscriptions are dropped from the loaded list.
            if (ParentIntegrationHelper.IsIntegrationEnabled())
                await ParentIntegrationHelper.AddParentInfoAsync(user, subSpecifier);
            else
                user.AppSubscriptions.RemoveAll(s => s.Subscription.OwnerId != null);

            return user;
        }

        /// <summary>
        /// Pushes the change to Grant ID first and updates the local user only afterwards, so a
        /// Grant ID failure leaves the local record untouched.
        /// </summary>
        public override async Task<User?> UpdateUserAsync(string subject, UserData data)
        {
            var user = await GetUserBySubjectAsync(subject);

            var grantIdUser = await GrantIdUserService.GetUserAsync(user.Subject);

            var grantIdUpdateUserRequest = await GetGrantIdUpdateUserRequestAsync(user, data, grantIdUser);

            try
            {
                await GrantIdUserService.UpdateUserAsync(subject, grantIdUpdateUserRequest);
            }
            catch (GrantIdApiException ex)
            {
                // The Grant ID error is translated into an API exception that carries the request
                // that was sent.
                throw exception.FromGrantId(ex, grantIdUpdateUserRequest);
            }

            // The diff returned by the repository becomes the event details; the event is filed
            // under the request's subscription, or the root when there is none.
            var dataDiff = userRepository.UpdateUserAndReturnDiff(user, data);
            AddEntityEvent(EventTypes.UserUpdated, EntityTypes.User, user.Id, RequestSubscription ?? SubscriptionSpecifier.Root, dataDiff);

            await EntitiesRepository.SaveChangesAsync();

            return user;
        }

        /// <summary>
        /// Builds the Grant ID update from local data, changing username or claims only when the
        /// default-type identifier is synced.
        /// </summary>
        protected override Task<ApplicationCreateUserRequest> GetGrantIdUpdateUserRequestAsync(User user, UserData data, UserInfoModel grantIdUser)
        {
            // Keeps digits, dots and plus signs, so "+1 (555) 010-0000" becomes "+15550100000"; an
            // empty phone becomes null.
            string? phone = !string.IsNullOrEmpty(data.Phone) ? System.Text.RegularExpressions.Regex.Replace(data.Phone, "[^.0-9+]", "") : null;

            // An empty email is sent as null; the username starts as Grant ID's current one, and
            // Claims stays null unless the identifier claim changes below.
            var request = new ApplicationCreateUserRequest
            {
                Name = data.Name,
                Email = data.EmailAddress == string.Empty ? null : data.EmailAddress,
                Phone = phone,
                Username = grantIdUser.Username,
                Claims = null
            };

            var defaultIdType = identifierScopeConfig.Value.GetDefaultIdentifierType();
            // A request with no identifier type is treated as addressing the default type.
            var idType = data.IdentifierType ?? defaultIdType;

            // Attend only CPF => Grant
            var isUpdatingGrantIdValue = !identifierScopeConfig.Value.DisableGrantIdIdentifierSync
                && idType == defaultIdType;

            if (isUpdatingGrantIdValue)
            {
                // When the Grant ID username is itself the identifier, the request's identifier
                // replaces the username and claims are left alone.
                if (oidcConfig.IsUsernameCpf())
                {
                    request.Username = data.Identifier;
                }
                else
                {
                    var grantIdCpf = grantIdUser.Claims.FirstOrDefault(c => c.Name == oidcConfig.CpfClaim);

                    // If the claim already matches after normalization, the request goes out
                    // without claims.
                    var isSameCpf = isSameIdentifier(idType, grantIdCpf?.Value, data.Identifier);

                    if (isSameCpf)
                        return Task.FromResult(request);

                    // A non-empty identifier sets the claim, adding it when missing; an empty one
                    // removes any existing claim.
                    if (!string.IsNullOrEmpty(data.Identifier))
                    {
                        if (grantIdCpf == null)
                        {
                            grantIdCpf = new ClaimModel { Name = oidcConfig.CpfClaim };
                            grantIdUser.Claims.Add(grantIdCpf);
                        }

                        grantIdCpf.Value = data.Identifier;
                    }
                    else if (grantIdCpf != null)
                    {
                        grantIdUser.Claims.Remove(grantIdCpf);
                    }

                    // Sends the full claim list as fresh copies; this also happens when both
                    // values are empty, in which case the claims go out unchanged.
                    request.Claims = grantIdUser.Claims.Select(c => new ClaimModel { Name = c.Name, DisplayName = c.DisplayName, Value = c.Value }).ToList();
                }
            }

            return Task.FromResult(request);
        }

        /// <summary>
        /// Either value empty gives false. Otherwise two spellings that the type's handler
        /// normalizes to the same string count as equal.
        /// </summary>
        private bool isSameIdentifier(Api.IdentifierTypes identifierType, string? grantIdIdentifier, string? identifier)
        {
            if (string.IsNullOrEmpty(grantIdIdentifier) || string.IsNullOrEmpty(identifier))
                return false;

            var handler = identifierHandlerProvider.GetHandlerOfType(identifierType);

            return handler.NormalizeIdentifier(grantIdIdentifier) == handler.NormalizeIdentifier(identifier);
        }

        /// <summary>
        /// Runs the base's OIDC refresh, then syncs identifier and phone from the sign-in claims,
        /// and returns whether anything changed so the caller knows a save is due.
        /// </summary>
        protected override bool UpdateOidcInfo(User user, ClaimsPrincipal userIdentity)
        {
            bool updated = base.UpdateOidcInfo(user, userIdentity);

            if (!identifierScopeConfig.Value.DisableGrantIdIdentifierSync)
            {
                var grantCpf = userIdentity.FindFirst(oidcConfig.CpfClaim)?.Value;
                var grantIdType = identifierScopeConfig.Value.GetDefaultIdentifierType();
                // Normalized with the default type's handler, so a differently formatted but equal
                // claim does not count as a change.
                grantCpf = identifierHandlerProvider.GetHandlerOfType(grantIdType).NormalizeIdentifier(grantCpf);

                if (!string.IsNullOrEmpty(grantCpf))
                {
                    if (user.Identifier != grantCpf)
                    {
                        user.Identifier = grantCpf;
                        updated = true;
                    }

                    // Keeps the typed identifier record of the default type in step with the main
                    // identifier, adding it when missing.
                    if (!user.TryGetIdentifierDtoOfType(grantIdType, out var idDto)
                        || idDto.Value != user.Identifier)
                    {
                        userRepository.AddOrUpdateIdentifierOfUser(user, grantIdType, user.Identifier!);
                        updated = true;
                    }
                }
            }

            // A non-empty "phone" claim replaces the stored phone; a missing or empty claim never
            // clears it.
            var phone = userIdentity.FindFirst("phone")?.Value;
            if (!string.IsNullOrEmpty(phone) && phone != user.Phone)
            {
                user.Phone = phone;
                updated = true;
            }

            return updated;
        }

        /// <summary>
        /// Sends the base's update hook through UpdateUserAsync, so this path also calls Grant ID
        /// and saves on its own.
        /// </summary>
        protected override async Task UpdateUserBeforeSaveChangesAsync(User user, UserData data)
        {
            await UpdateUserAsync(user.Subject, data);
        }

        /// <summary>
        /// When electronic signatures do not collect geolocation, any location the client sent is
        /// discarded; when they do, it is validated against the required flag.
        /// </summary>
        public void ApplyElectronicSignatureGeolocationPolicy(Api.Signature.SignatureEvidencesFromClientModel? evidences)
        {
            if (!electronicSignatureConfig.Value.CollectGeolocation)
            {
                if (evidences != null)
                    evidences.Geolocation = null;

                return;
            }

            validateGeolocationProvided(evidences, electronicSignatureConfig.Value.IsGeolocationRequired);
        }

        /// <summary>
        /// Geolocation is required only when digital signatures both collect evidences and require
        /// geolocation; unlike the electronic path, a sent location is never stripped here.
        /// </summary>
        public void ValidateDigitalSignatureGeolocationProvided(Api.Signature.SignatureEvidencesFromClientModel? evidences)
        {
            validateGeolocationProvided(evidences, digitalSignatureConfig.Value.CollectEvidences && digitalSignatureConfig.Value.IsGeolocationRequired);
        }

        private void validateGeolocationProvided(Api.Signature.SignatureEvidencesFromClientModel? evidences, bool isGeolocationRequired)
        {
            // Null evidences, a null location or an incomplete one, by HasAll, fail whenever
            // geolocation is required.
            if (isGeolocationRequired && evidences?.Geolocation?.HasAll() != true)
            {
                throw exception.Api(ErrorCodes.MissingGeolocationEvidence);
            }
        }

        /// <summary>
        /// Records a document event and saves at once, attributing it to the request's agent or,
        /// failing that, to the user decoded from a non-centralized ticket.
        /// </summary>
        public async Task SaveEventAsync(Document document, string? ipAddress, string? ticket, EventTypes eventType, FlowActionService flowActionService, Guid? documentFileId = default, Guid? attachmentId = default)
        {
            var agent = AgentIfAny();
            string? details = !string.IsNullOrEmpty(ipAddress) ? "ip:" + ipAddress : null;

            if (agent == null && ticket != null && !flowActionService.IsCentralizedTicket(ticket))
            {
                try
                {
                    // A ticket that cannot be decoded is logged, and the event is still saved
                    // without an agent.
                    agent = await flowActionService.GetActionUserFromTicketAsync(ticket, document);
                    details += "|ticket";
                }
                catch (Exception e)
                {
                    logger.LogWarning(e, "Could not decode ticket for document {DocumentId}", document.Id);
                }
            }

            if (documentFileId != null)
                details += "|documentfile:" + documentFileId.ToString();

            if (attachmentId != null)
                details += "|attachment:" + attachmentId.ToString();

            await AddEventAsync(eventType, document, agent, details);

            await EntitiesRepository.SaveChangesAsync();
        }

        /// <summary>
        /// Checks a permission in one subscription and returns the id actually checked; an
        /// application bound to a subscription always uses its own id over the one passed.
        /// </summary>
        public async Task<Guid> ValidatePermissionForSubscriptionAsync(Guid? subscriptionId, ClaimsPrincipal user, Permissions permission)
        {
            var agent = this.CurrentAgent;

            if (agent is Melsano.Signer.Site.Entities.Application application)
            {
                if (application.SubscriptionId != null)
                    subscriptionId = application.SubscriptionId.Value;
            }

            // A null id at this point would mean the root subscription, which this check refuses.
            if (subscriptionId == null) throw exception.Api(ErrorCodes.PermissionDeniedForRootSubscription);

            await this.authService.RequirePermissionAsync(user, new SubscriptionSpecifier(subscriptionId.Value), permission);
            return subscriptionId.Value;
        }

        /// <summary>
        /// Deletes the agent's folder accesses in every folder of the subscription, in the database
        /// at once through ExecuteDeleteAsync, without loading or tracking the rows.
        /// </summary>
        public async Task OnSubscriptionAccessRemovedAsync(Guid userId, Guid subscriptionId)
        {
            //Clean all FolderAccesses

            await EntitiesRepository.Context.FolderAccesses.Where(fa => fa.Folder.SubscriptionId == subscriptionId && fa.AgentId == userId)
                                            .ExecuteDeleteAsync();
        }

        /// <summary>
        /// Resolves a site entity from its type and id for the engine's generic handling; types not
        /// listed fall to the base.
        /// </summary>
        public override async Task<object?> GetEntityAsync(EntityTypes type, Guid id)
        {
            switch (type)
            {
                case EntityTypes.Document:
                    return await this.documentRepository.SelectByIdAsync(id, true);
                case EntityTypes.SignedDocument:
                    return await this.signedDocumentRepository.SelectByIdAsync(id);
                case EntityTypes.Observer:
                    return await observerRepository.SelectByIdAsync(id);
                case EntityTypes.Notification:
                    return await this.notificationRepository.SelectByIdAsync(id);
                case EntityTypes.Folder:
                    return await this.folderRepository.SelectByIdOrDeletedAsync(id);
                case EntityTypes.FolderAccess:
                    return await this.folderAccessRepository.SelectByIdAsync(id);
                case EntityTypes.DocumentUser:
                    return await this.documentUserRepository.SelectByIdAsync(id);
                case EntityTypes.Approver:
                    return await this.approverRepository.SelectByIdAsync(id);
                case EntityTypes.Signer:
                    return await this.signerRepository.SelectByIdAsync(id);
                case EntityTypes.SignRule:
                    return await this.signRuleRepository.SelectByIdAsync(id);
                case EntityTypes.SignRuleUser:
                    return await this.signRuleUserRepository.SelectByIdAsync(id);
                case EntityTypes.ApproverRule:
                    return await this.approverRuleRepository.SelectByIdAsync(id);
                case EntityTypes.ApproverRuleUser:
                    return await this.approverRuleUserRepository.SelectByIdAsync(id);
                case EntityTypes.Certificate:
                    return await this.certificateRepository.SelectByIdAsync(id);
                case EntityTypes.Setting:
                    return await this.settingRepository.SelectByIdAsync(id);
                case EntityTypes.Subscription:
                    return await this.subscriptionRepository.SelectByIdAsync(id, true, false);
                case EntityTypes.Invoice:
                    // Invoices and terms-of-use versions have int keys, recovered from the Guid
                    // with GuidToInt as packed by IntToGuid.
                    return await this.invoiceRepository.SelectByIdAsync(GuidToInt(id));
                case EntityTypes.Attachment:
                    return await this.attachmentRepository.SelectByIdAsync(id, true);
                case EntityTypes.Receipt:
                    return await this.receiptRepository.SelectByIdAsync(id);
                case EntityTypes.TermsOfUseVersion:
                    return await this.termsOfUseRepository.SelectVersionByIdAsync(GuidToInt(id));
                case EntityTypes.Meeting:
                    return await this.meetingRepository.SelectByIdAsync(id);
                case EntityTypes.DocumentFlow:
                    return await this.documentFlowRepository.GetAsync(id);
                case EntityTypes.SignatureImage:
                    return await this.signatureImageRepository.SelectByIdAsync(id, false);
                case EntityTypes.SignatureInitialsImage:
                    return await this.signatureInitialsImageRepository.SelectByIdAsync(id);
                case EntityTypes.BillingPlan:
                    return await this.billingPlanRepository.SelectByIdAsync(id);
                case EntityTypes.BlockedRecipient:
                    return null;
                case EntityTypes.SecurityContext:
                    return await this.securityContextRepository.SelectByIdAsync(id, true);
                case EntityTypes.Template:
                    return await this.templateRepository.SelectByIdSimpleAsync(id, true);
                case EntityTypes.SubscriptionContact:
                    return await this.subscriptionContactRepository.SelectByIdAsync(id, true);
                case EntityTypes.NotificationProviderEntry:
                    // Read straight from the context by primary key, with no repository in
                    // between.
                    return await this.appDbContext.NotificationProviderEntries.FindAsync(id);
                default:
                    return await base.GetEntityAsync(type, id);
            }
        }

        /// <summary>
        /// Returns a display name for an entity of the given type; types not listed fall to the
        /// base.
        /// </summary>
        public override string? GetName(EntityTypes type, object entity)
        {
            switch (type)
            {
                case EntityTypes.Subscription:
                    var subscription = (Entities.Subscription)entity;
                    // Order of preference: a non-empty Alias, then Name, then the localized
                    // "PersonalAccount" text formatted with the owner's name.
                    return string.IsNullOrEmpty(subscription.Alias) ? subscription.Name ?? string.Format(businessServiceLocalizer["PersonalAccount"], subscription.Owner?.Name) : subscription.Alias;
                case EntityTypes.User:
                    return ((Entities.User)entity).Name;
                case EntityTypes.Application:
                    return ((Entities.Application)entity).Name;
                case EntityTypes.Invitation:
                    return ((Invite<Entities.Subscription, Entities.Agent, Entities.SubscriptionAccess, AuthorizationData, RootAuthorizationData, EntityTypes, Roles, RootRoles>)entity).EmailAddress;
                case EntityTypes.Document:
                    return ((Entities.Document)entity).Name;
                case EntityTypes.SignedDocument:
                    return ((Entities.SignedDocument)entity).Document.Name;
                case EntityTypes.Folder:
                    return ((Entities.Folder)entity).Name;
                case EntityTypes.Setting:
                    return ((Entities.Setting)entity).Key;
                case EntityTypes.Invoice:
                    var invoice = entity as Entities.Invoice;
                    // Shown as the invoice's month in English, so month 3 gives "March" followed
                    // by the year.
                    return new DateTime(invoice!.Year, invoice.Month, 1).ToString("MMMM yyy", new CultureInfo("en-US"));
                case EntityTypes.Attachment:
                    return ((Entities.Attachment)entity).Name;
                case EntityTypes.Receipt:
                    var receipt = entity as Entities.Receipt;
                    // Uses the issue date when set, otherwise the creation date, in the same
                    // month-and-year form.
                    return (receipt!.IssueDate.HasValue ? receipt.IssueDate.Value : receipt.CreationDate).ToString("MMMM yyy", new CultureInfo("en-US"));
                case EntityTypes.TermsOfUseVersion:
                    return ((Entities.TermsOfUseVersion)entity).Id.ToString();
                case EntityTypes.Meeting:
                    return ((Entities.Meeting)entity).Id.ToString();
                case EntityTypes.DocumentFlow:
                    return ((Entities.DocumentFlow)entity).Name;
                case EntityTypes.SignatureImage:
                    return ((Entities.SignatureImage)entity).Name;
                case EntityTypes.SignatureInitialsImage:
                    return ((Entities.SignatureInitialsImage)entity).Id.ToString();
                case EntityTypes.BillingPlan:
                    return ((Entities.BillingPlan)entity).Name;
                case EntityTypes.BlockedRecipient:
                    return ((Entities.BlockedRecipient)entity).Recipient;
                case EntityTypes.SecurityContext:
                    return ((Entities.SecurityContext)entity).Name;
                case EntityTypes.Template:
                    return ((Entities.Template)entity).Name;
                case EntityTypes.SubscriptionContact:
                    return ((Entities.SubscriptionContact)entity).Name;
                case EntityTypes.NotificationProviderEntry:
                    // Uses "as" rather than a cast, so an entity of another type gives null here
                    // instead of an InvalidCastException.
                    var notificationProviderEntry = entity as NotificationProviderEntry;
                    return notificationProviderEntry?.ProviderName;
                default:
                    return base.GetName(type, entity);
            }
        }
    }
}
