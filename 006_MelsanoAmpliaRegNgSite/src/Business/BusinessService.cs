/*
 * Adapts the generic engine business service to this site by binding its type parameters to the
 * site's entity, model and enum types and by adding site repositories. It copies subscription data
 * onto entities, keeps a user's Identifier in step with the OIDC preferred_username claim, records
 * events for the current Agent, and updates subscription access through SubscriptionAccessService,
 * turning each failure into an ApiException. Entity lookups and display names are chosen by
 * EntityTypes, with the base class handling any type not listed. User listings and agent views
 * count a subscription access as valid only when SubscriptionCache shows the subscription as
 * active, and for a registration authority also its certification authority.
 */
using Grant.Id.Client;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorization;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Api.Users;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Invites;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business
{
    /// <summary>
    /// The type arguments bind every inherited engine method to these concrete repositories,
    /// mappers, models and enums, so changing one argument changes the type that all base logic
    /// reads and writes.
    /// </summary>
    public class BusinessService : EngineBusinessService<
        EntitiesRepository,
        AppDbContext,
        RoleAuthorizationService,
        SubscriptionMapper,
        SubscriptionCache,
        MailFormatter,
        ModelConverter,
        ParentIntegrationHelper,
        Subscription,
        Agent,
        User,
        Application,
        SubscriptionAccess,
        ApplicationKey,
        SubscriptionData,
        SubscriptionModel,
        UserData,
        UserModel,
        AuthorizationData,
        RootAuthorizationData,
        SubscriptionAccessModel,
        SubscriptionAccessDetailedModel,
        EventTypes,
        EntityTypes,
        ErrorCodes,
        Roles,
        RootRoles,
        Permissions,
        BlobStorageFolders>
    {
        /// <summary>
        /// Supplies the authority resolved from the request, and the request subscription that
        /// GetUnfilteredUserPermissionsOnRequestSubscriptionAsync reads.
        /// </summary>
        private readonly RequestContext requestContext;
        private readonly SubscriptionAccessService subscriptionAccessService;

        /// <summary>
        /// In this class these repositories and services are read only by GetEntityAsync, one per
        /// entity type it handles.
        /// </summary>
        private readonly CertificateTypeRepository certificateTypeRepository;
        private readonly OrderRepository orderRepository;
        private readonly CertificationAuthorityRepository certificationAuthorityRepository;
        private readonly RegistrationAuthorityRepository registrationAuthorityRepository;
        private readonly RegistrationAgentRepository registrationAgentRepository;
        private readonly ServicePlaceRepository servicePlaceRepository;
        private readonly DeviceRepository deviceRepository;
        private readonly HolderTypeService holderTypeService;
        private readonly CustomerAccountRepository customerAccountRepository;
        private readonly DocumentValidationRepository documentValidationRepository;
        private readonly PkiBrazilDailyReportService pkiBrazilDailyReportService;
        private readonly ISafService safService;
        private readonly PepRepository pepRepository;

        /// <summary>
        /// Seventeen parameters go to the base constructor, including httpContextAccessor even
        /// though it sits among the site parameters; the remaining ones are kept in fields for this
        /// class.
        /// </summary>
        public BusinessService(
            EntitiesRepository entitiesRepository,
            ILogger<BusinessService> logger,
            IApiKeyHasher apiKeyHasher,
            IOptions<OidcConfig> oidcConfig,
            IOptions<EmailConfig> emailConfigAccessor,
            SubscriptionCache subscriptionCache,
            MailFormatter mailFormatter,
            IMailSender mailSender,
            IOptions<GeneralConfig> generalConfig,
            ParentIntegrationHelper parentIntegrationHelper,
            ModelConverter modelConverter,
            BlobStorage blobStorage,
            RoleAuthorizationService roleAuthorizationService,
            IChildMapperProvider<SubscriptionModel, SubscriptionAccessModel, UserModel, Roles, RootRoles> childRoleMapperProvider,
            IGrantIdUserService grantIdUserService,
            IStringLocalizerHelper stringLocalizerHelper,
            RequestContext requestContext,
            SubscriptionAccessService subscriptionAccessService,
            CertificateTypeRepository certificateTypeRepository,
            OrderRepository orderRepository,
            CertificationAuthorityRepository certificationAuthorityRepository,
            RegistrationAuthorityRepository registrationAuthorityRepository,
            RegistrationAgentRepository registrationAgentRepository,
            ServicePlaceRepository servicePlaceRepository,
            DeviceRepository deviceRepository,
            HolderTypeService holderTypeService,
            CustomerAccountRepository customerAccountRepository,
            IHttpContextAccessor httpContextAccessor,
            DocumentValidationRepository documentValidationRepository,
            PkiBrazilDailyReportService pkiBrazilDailyReportService,
            ISafService safService,
            PepRepository pepRepository)
            : base(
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
            this.requestContext = requestContext;
            this.subscriptionAccessService = subscriptionAccessService;
            this.certificateTypeRepository = certificateTypeRepository;
            this.orderRepository = orderRepository;
            this.certificationAuthorityRepository = certificationAuthorityRepository;
            this.registrationAuthorityRepository = registrationAuthorityRepository;
            this.registrationAgentRepository = registrationAgentRepository;
            this.servicePlaceRepository = servicePlaceRepository;
            this.deviceRepository = deviceRepository;
            this.holderTypeService = holderTypeService;
            this.customerAccountRepository = customerAccountRepository;
            this.documentValidationRepository = documentValidationRepository;
            this.pkiBrazilDailyReportService = pkiBrazilDailyReportService;
            this.safService = safService;
            this.pepRepository = pepRepository;
        }

        /// <summary>
        /// Makes the base GetUserAgent public and returns it as a User.
        /// </summary>
        public User UserAgent()
        {
            return GetUserAgent();
        }

        /// <summary>
        /// Makes the base request subscription public; it is nullable, so callers must check
        /// HasValue before reading Value.
        /// </summary>
        public SubscriptionSpecifier? RequestSubscription
        {
            get { return base.RequestSubscription; }
        }

        /// <summary>
        /// Only Name and Alias are copied from the data; every other property of the subscription
        /// keeps its current value.
        /// </summary>
        protected override void FillSubscriptionFromData(Subscription sub, SubscriptionData data)
        {
            sub.Name = data.Name;
            sub.Alias = data.Alias;
        }

        protected override Subscription CreateInstanceFromSubscriptionData(SubscriptionData data)
        {
            // Creating a subscription from SubscriptionData is not supported here, so any base
            // path that reaches this method throws NotSupportedException.
            throw new NotSupportedException();
        }

        protected override bool UpdateOidcInfo(User user, ClaimsPrincipal userIdentity)
        {
            // The base result is kept so that changes made by the base still report true even when
            // the username does not change.
            bool updated = base.UpdateOidcInfo(user, userIdentity);

            // FindFirst yields null when the claim is absent, so the identifier is left alone; for
            // example, a claim "jdoe" and an Identifier "old" sets Identifier to "jdoe" and
            // returns true.
            string username = userIdentity.FindFirst("preferred_username")?.Value;
            if (!string.IsNullOrEmpty(username) && username != user.Identifier)
            {
                user.Identifier = username;
                updated = true;
            }
            return updated;
        }

        protected override void AddEvent(EventTypes type, EntityTypes entityType, Guid entityId, SubscriptionSpecifier subscription, string details = null)
        {
            // The event is recorded against the current Agent property, not an agent taken from
            // the arguments, and the subscription is passed through unchanged.
            EntitiesRepository.AddEvent(Agent, type, entityType, entityId, subscription, details);
        }

        public Task<CertificationAuthority> GetCertificationAuthorityFromRequestAsync()
        {
            return requestContext.GetCertificationAuthorityFromRequestAsync();
        }

        public Task<Authority> GetAuthorityFromRequestAsync()
        {
            return requestContext.GetAuthorityFromRequestAsync();
        }

        /// <summary>
        /// Checks the request subscription and the role data first, then loads the subscription,
        /// applies the roles and saves only when the update reports no failure.
        /// </summary>
        public override async Task UpdateSubscriptionAccessAsync(Agent agent, AuthorizationData data)
        {
            // Both checks run before any database access, so invalid input never reaches the
            // repository.
            EnsureNormalSubscriptionSpecified();
            EnsureAuthorizationDataIsValid(data);

            // fetch the subscription
            Subscription subscription = await EntitiesRepository.GetRequiredSubscriptionAsync(RequestSubscription.Value.NormalSubscriptionId);

            // A null result means the roles were applied; a non-null value names the rule the
            // change would break.
            var failure = await subscriptionAccessService.UpdateAgentSubscriptionAccessAsync(
                agent,
                subscription,
                data.Roles,
                false
            );

            if (failure != null)
            {
                // Each known failure maps to its own error code; an unhandled enum value throws
                // NotImplementedException, so a new failure kind can never fall through to the
                // save.
                switch (failure.Value)
                {
                    case UpdateUserSubAccessFailure.RoleConflict:
                        throw new ApiException(ErrorCodes.CommonError, $"{(Agent is Application ? "Application" : "User")} has roles with conflict");
                    case UpdateUserSubAccessFailure.CoordinatorMissing:
                        throw new ApiException(ErrorCodes.CoordinatorMissing, "Cannot remove the last coordinator");
                    case UpdateUserSubAccessFailure.CoordinatorSwap:
                        throw new ApiException(ErrorCodes.CoordinatorSwap, "The authority cannot have multiple coordinators");
                    default:
                        throw new NotImplementedException($"Not implement failure handle for type {failure}");
                }
            }

            // Reached only when failure is null; any exception above skips this save for the call.
            await EntitiesRepository.SaveChangesAsync();
        }

        public override Task<Invite<Subscription, Agent, SubscriptionAccess, AuthorizationData, RootAuthorizationData, EntityTypes, Roles, RootRoles>> CreateInviteAsync(CreateInviteRequest<AuthorizationData, RootAuthorizationData, Roles, RootRoles> request)
        {
            // Invites are not supported by this service; every call throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Users are loaded with AppSubscriptions included; when there is no request subscription
        /// or globalSearch is true, no filter is applied and all users are returned.
        /// </summary>
        protected override IQueryable<User> FilterSubscription(bool globalSearch)
        {
            var query = EntitiesRepository.Users
                .Include(u => u.AppSubscriptions)
                .AsQueryable();

            if (RequestSubscription.HasValue && !globalSearch)
            {
                // looking up user in root sub - show only users with root roles
                if (RequestSubscription.Value.IsRoot)
                {
                    // In the root subscription only users with at least one root role flag set are
                    // listed.
                    query = query.Where(u => u.RootRoleFlags != 0);
                }
                // looking up user in one sub - return only users inside this subscription
                else
                {
                    // In a normal subscription a user is kept only when one of their access rows
                    // points to the request's DbSubscriptionId.
                    query = query.Where(u => u.AppSubscriptions.Any(sa => sa.SubscriptionId == RequestSubscription.Value.DbSubscriptionId));
                }
            }
            return query;
        }

        /// <summary>
        /// With parent integration enabled the listing comes wholly from the helper. Otherwise it
        /// filters, orders by normalized name, pages with Skip and Take, and counts the query
        /// without paging; for example, Offset 20, Limit 10 and 35 matches give 10 items and
        /// TotalCount 35.
        /// </summary>
        public override async Task<PaginatedSearchResponse<UserModel>> GetUsersAsync(PaginatedSearchParams parameters, bool globalSearch)
        {
            if (ParentIntegrationHelper.IsIntegrationEnabled())
            {
                return await ParentIntegrationHelper.GetUsersAsync(RequestSubscription, parameters);
            }
            var query = FilterSubscription(globalSearch);

            if (!string.IsNullOrEmpty(parameters.Q))
            {
                // The search text goes through the same DbNormalize step as the NormalizedName and
                // NormalizedIdentifier columns, so the Contains match compares like with like.
                var qNormalized = parameters.Q.DbNormalize();
                query = query.Where(e => e.NormalizedName.Contains(qNormalized)
                                      || e.NormalizedIdentifier.Contains(qNormalized));
            }

            // add order
            query = query.OrderBy(u => u.NormalizedName, parameters.Order);

            // get the page of items, taking limit+offset
            var filtered = await query.Skip(parameters.Offset).Take(parameters.Limit).ToListAsync();

            // getting the models
            var models = new List<UserModel>();

            // Subscriptions are loaded one user at a time, in sequence, through the override
            // below, so each model lists only valid subscriptions.
            foreach (User user in filtered)
            {
                models.Add(ModelConverter.ToModel(user, RequestSubscription, await GetAgentSubscriptionsAsync(user)));
            }

            // count the total for paging
            return new PaginatedSearchResponse<UserModel>
            {
                Items = models,
                TotalCount = await query.CountAsync(),
            };
        }

        /// <summary>
        /// Picks the repository or service for the entity type; types not listed here go to the
        /// base. What happens for an unknown id depends on each repository method called.
        /// </summary>
        public override async Task<object> GetEntityAsync(EntityTypes type, Guid id)
        {
            switch (type)
            {
                case EntityTypes.RegistrationAuthority:
                    return await registrationAuthorityRepository.SelectSimpleByIdAsync(id);
                case EntityTypes.ServicePlace:
                    return await servicePlaceRepository.SelectSimpleByIdAsync(id);
                case EntityTypes.CertificateType:
                    return await certificateTypeRepository.SelectSimpleByIdAsync(id);
                case EntityTypes.CertificationAuthority:
                    return await certificationAuthorityRepository.SelectByIdAsync(id);
                case EntityTypes.Order:
                    return await orderRepository.SelectByIdAsync(id);
                case EntityTypes.RegistrationAgent:
                    return await registrationAgentRepository.SelectByIdAsync(id);
                case EntityTypes.Device:
                    return await deviceRepository.GetAsync(id);
                case EntityTypes.HolderType:
                    return await holderTypeService.GetAsync(id);
                case EntityTypes.CustomerAccount:
                    return await customerAccountRepository.SelectRequiredByIdAsync(id);
                case EntityTypes.OrderStatusTransition:
                    return await orderRepository.SelectTransitionsByIdAsync(id);
                case EntityTypes.DocumentValidation:
                    // The document validation is loaded together with its order.
                    return await documentValidationRepository.RequiredSelectByIdAsync(id, DocumentValidationIncludes.Order);
                case EntityTypes.PkiBrazilDailyReport:
                    return await pkiBrazilDailyReportService.GetRequiredAsync(id);
                case EntityTypes.Saf:
                    return await safService.GetRequiredAsync(id);
                case EntityTypes.PepImport:
                    return await pepRepository.SelectRequiredImportByIdAsync(id);
                default:
                    return await base.GetEntityAsync(type, id);
            }
        }

        /// <summary>
        /// Casts the entity to the class that matches the type, so callers must pass the object
        /// GetEntityAsync returned for that same type; any other object throws
        /// InvalidCastException.
        /// </summary>
        public override string GetName(EntityTypes type, object entity)
        {
            switch (type)
            {
                case EntityTypes.RegistrationAuthority:
                    return ((RegistrationAuthority)entity).Name;
                case EntityTypes.ServicePlace:
                    return ((ServicePlace)entity).Name;
                case EntityTypes.CertificateType:
                    return ((CertificateType)entity).Name;
                case EntityTypes.Order:
                    return ((Order)entity).Number;
                case EntityTypes.CertificationAuthority:
                    return ((CertificationAuthority)entity).Name;
                case EntityTypes.RegistrationAgent:
                    // A registration agent is named after its user, so User must be loaded or this
                    // line throws a NullReferenceException.
                    return ((RegistrationAgent)entity).User.Name;
                case EntityTypes.Device:
                    return ((Device)entity).Alias;
                case EntityTypes.HolderType:
                    return ((HolderType)entity).Name;
                case EntityTypes.CustomerAccount:
                    return ((CustomerAccount)entity).Name;
                case EntityTypes.OrderStatusTransition:
                    // Entities without a name field are labelled with the ToString of their id,
                    // type or date.
                    return ((OrderStatusTransition)entity).Id.ToString();
                case EntityTypes.DocumentValidation:
                    return ((DocumentValidation)entity).Type.ToString();
                case EntityTypes.PkiBrazilDailyReport:
                    return ((PkiBrazilDailyReport)entity).Date.ToString();
                case EntityTypes.Saf:
                    // The Saf entity type is backed by the SafOccurrence class.
                    return ((SafOccurrence)entity).Number;
                case EntityTypes.PepImport:
                    return ((PepImport)entity).Date.ToString();
                default:
                    return base.GetName(type, entity);
            }
        }

        /// <summary>
        /// Same accesses as the base, reduced to those on valid subscriptions by
        /// getValidSubscriptions.
        /// </summary>
        public override async Task<IEnumerable<SubscriptionAccessModel>> GetAgentSubscriptionsAsync(Agent agent)
        {
            var subAccess = await base.GetAgentSubscriptionsAsync(agent);
            return getValidSubscriptions(subAccess);
        }

        /// <summary>
        /// Unlike GetAgentSubscriptionsAsync, this keeps every access and marks each one with
        /// IsValid instead of dropping the invalid ones.
        /// </summary>
        public async Task<UserModel> GetUnfilteredAgentModelAsync(User user)
        {
            var subAccess = await base.GetAgentSubscriptionsAsync(user);

            // Throws UserNotFound before any model is built when the user has no access to the
            // request subscription.
            validateAgentInSubscription(user.Id, subAccess);

            var model = ModelConverter.ToModel(user, RequestSubscription, subAccess);

            // consider accesses on valid subscriptions (sub status is active for itself and cascade subscription if exists)
            var subAccessValidSubscriptions = getValidSubscriptions(subAccess);
            // For example, with accesses to an active certification authority A and to a
            // registration authority B whose authority is inactive, A is marked valid and B is
            // not.
            var subIdsList = subAccessValidSubscriptions.Select(vsa => vsa.SubscriptionId);

            // update the result to invalidate subscriptions not present on valid subscriptions list
            foreach (var sub in model.Subscriptions)
            {
                sub.IsValid = subIdsList.Contains(sub.SubscriptionId);
            }

            return model;
        }

        private void validateAgentInSubscription(Guid userId, IEnumerable<SubscriptionAccessModel> subs)
        {
            // A missing request subscription is treated as root, and root skips the membership
            // check.
            var specifier = RequestSubscription ?? SubscriptionSpecifier.Root;

            // For a non-root specifier, DbSubscriptionId is read with Value, so it must have a
            // value.
            if (!specifier.IsRoot && !subs.Any(s => s.SubscriptionId == specifier.DbSubscriptionId.Value))
            {
                throw new ApiException(ErrorCodes.UserNotFound, $"User not found: {userId}");
            }
        }

        /// <summary>
        /// Builds a new list, keeping an access only if the cached subscription exists and is
        /// active. A registration authority also needs an active cached certification authority;
        /// any other kind of subscription is dropped.
        /// </summary>
        private IEnumerable<SubscriptionAccessModel> getValidSubscriptions(IEnumerable<SubscriptionAccessModel> subAccess)
        {
            var validSubscriptions = new List<SubscriptionAccessModel>();
            foreach (var sa in subAccess)
            {
                // Check registration authority for valid certificate authority
                SubscriptionCache.TryGet(sa.SubscriptionId, out var sub);
                // Missing or inactive subscriptions are dropped here, before the type checks.
                if (sub != null && sub.Status == SubscriptionStatus.Active)
                {
                    // if sub is certification authority, it must be added
                    if (sub is CertificationAuthority)
                    {
                        validSubscriptions.Add(sa);
                    }
                    // if subscription is a registration authority, it must check its cascade ca
                    else if (sub is RegistrationAuthority ra)
                    {
                        // The cascade check uses the registration authority's
                        // CertificationAuthorityId and applies the same rule: present in the cache
                        // and active.
                        SubscriptionCache.TryGet(ra.CertificationAuthorityId, out var cascadeSub);
                        if (cascadeSub != null && cascadeSub.Status == SubscriptionStatus.Active)
                        {
                            // valid because registration authority and has valid certification authority cascade
                            validSubscriptions.Add(sa);
                        }
                    }
                }
            }
            return validSubscriptions;
        }

        /// <summary>
        /// Returns root roles when the request targets root, or the subscription roles otherwise.
        /// It reads the request subscription with Value, so one must be set.
        /// </summary>
        public async Task<UserPermissionsResponse<Roles, RootRoles>> GetUnfilteredUserPermissionsOnRequestSubscriptionAsync(User user)
        {
            var userModel = await GetUnfilteredAgentModelAsync(user);

            if (requestContext.RequestSubscription.Value.IsRoot)
            {
                return new UserPermissionsResponse<Roles, RootRoles>()
                {
                    RootRoles = userModel.RootRoles,
                };
            }
            else
            {
                // Takes the roles of the first entry in model.Subscriptions with no IsValid check,
                // or an empty list when there is no entry.
                return new UserPermissionsResponse<Roles, RootRoles>()
                {
                    Roles = userModel.Subscriptions.FirstOrDefault()?.Roles ?? new List<Roles>()
                };
            }
        }
    }
}
