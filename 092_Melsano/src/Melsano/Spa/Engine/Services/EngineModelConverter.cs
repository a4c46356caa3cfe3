/*
 * Converts engine entities (subscriptions, users, applications, agents, application keys,
 * subscription accesses, invites, events and servers) and user data from the sign-in server into
 * API models. Most public ToModel methods are virtual and hand off to a protected FillModel that
 * builds a new model by copying properties, so a subclass can change one mapping and keep the
 * rest. The user and application conversions share the same filtering. Accesses with no roles are
 * dropped. When a subscription specifier is given, only accesses for its DbSubscriptionId are
 * kept, and root roles are emptied unless that specifier is Root. ToChildModel repeats this
 * filtering after translating roles through a mapper, which it gets from the injected provider by
 * child namespace.
 */
using Grant.Id.Api.Models;

using Melsano.Spa.Api;
using Melsano.Spa.Api.Agents;
using Melsano.Spa.Api.ApplicationKeys;
using Melsano.Spa.Api.Applications;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Events;
using Melsano.Spa.Api.Invites;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.ChildIntegration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Api.Servers;

namespace Melsano.Spa.Engine.Services
{
    /// <summary>
    /// The generic parameters tie each entity type to its model type. The new() constraints on the
    /// model types let the converter create them directly.
    /// </summary>
    public class EngineModelConverter<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionModel,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles
        >
        where TSubscription : EngineSubscription, ISubscription
        where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
        where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
        where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TSubscriptionModel : EngineSubscriptionModel, new()
        where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
        where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
        where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
        where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
    {
        public EngineModelConverter(
            IChildMapperProvider<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles> childRoleMapperProvider
        )
        {
            // The provider is the only state the converter holds, and only ToChildModel uses it.
            this.childRoleMapperProvider = childRoleMapperProvider;
        }

        readonly IChildMapperProvider<TSubscriptionModel, TSubscriptionAccessModel, TUserModel, TRoles, TRootRoles> childRoleMapperProvider;

        public virtual TSubscriptionModel ToModel(TSubscription sub)
        {
            // Overrides of this method also change the nested Subscription built by
            // ToDetailedModel.
            return FillModel(sub);
        }

        protected TSubscriptionModel FillModel(TSubscription sub)
        {
            // Only these four values are copied, and ParentSubscriptionId is passed through
            // unchanged.
            var model = new TSubscriptionModel
            {
                Id = sub.Id,
                Name = sub.Name,
                Alias = sub.Alias,
                ParentSubscriptionId = sub.ParentSubscriptionId
            };

            return model;
        }

        public virtual TUserModel ConvertModel(UserModel grantIdUserModel)
        {
            // The sign-in server's Id goes into Subject, not Id. The local Id, lock state, root
            // roles and subscriptions stay at their defaults until FillUser runs.
            var user = new TUserModel
            {
                EmailAddress = grantIdUserModel.Email,
                Name = grantIdUserModel.Name,
                Subject = grantIdUserModel.Id
            };

            return user;
        }

        public virtual TUserModel ToModel(
            TUser user,
            SubscriptionSpecifier? subscriptionSpecifier,
            IEnumerable<TSubscriptionAccessModel> subAccessModels
        )
        {
            return FillModel(user, subscriptionSpecifier, subAccessModels);
        }

        /// <summary>
        /// Completes a model made from the sign-in server's data with the local user's id, state, root roles and accesses.
        /// </summary>
        public virtual void FillUser(TUserModel model, TUser user)
        {
            model.Id = user.Id;
            model.IsLocked = user.IsLocked;
            model.ParentId = user.ParentId;
            model.RootRoles = user.AllRootRoles;
            // A null AppSubscriptions gives an empty list. Each access goes through ToModel, so
            // null roles become an empty collection. Unlike FillModel, no specifier filter is
            // applied here and accesses without roles are kept.
            model.Subscriptions = (user.AppSubscriptions ?? new List<TSubscriptionAccess>()).Select(s => ToModel(s)).ToList();
        }

        protected TUserModel FillModel(
            TUser user,
            SubscriptionSpecifier? subscriptionSpecifier,
            IEnumerable<TSubscriptionAccessModel> subAccessModels
        )
        {
            // The root roles follow the specifier. With no specifier or with Root, all root roles
            // are returned. With a specifier for any other subscription, the collection is empty.
            var userModel = new TUserModel
            {
                Id = user.Id,
                Subject = user.Subject,
                Name = user.Name,
                ParentId = user.ParentId,
                ParentRootRoles = user.ParentRootRoles,
                RootRoles = subscriptionSpecifier.HasValue && subscriptionSpecifier.Value != SubscriptionSpecifier.Root
                    ? []
                    : user.AllRootRoles,
                EmailAddress = user.EmailAddress,
                IsLocked = user.IsLocked,
            };

            var model = userModel;

            var subscriptions = new List<TSubscriptionAccessModel>();

            // A null sequence leaves the user with an empty subscription list rather than null.
            if (subAccessModels != null)
            {
                // Accesses whose Roles collection is empty are skipped. Roles must not be null
                // here, because Any throws on a null source.
                var activeSubAccessModels =
                        subAccessModels
                            .Where(sa => sa.Roles.Any());

                foreach (var subAccess in activeSubAccessModels)
                {
                    // With a specifier whose DbSubscriptionId is 5, an access for subscription 7
                    // is skipped and one for 5 is kept. Root is compared the same way as any other
                    // specifier.
                    if (subscriptionSpecifier.HasValue && subAccess.SubscriptionId != subscriptionSpecifier.Value.DbSubscriptionId)
                        continue;

                    subscriptions.Add(subAccess);
                }
            }

            model.Subscriptions = subscriptions;

            return model;
        }

        public virtual EngineUserModel<EngineSubscriptionAccessModel<string>, string> ToChildModel(
            TUser user,
            SubscriptionSpecifier? subscriptionSpecifier,
            IEnumerable<TSubscriptionAccessModel> subAccessModels,
            string childNamespace
        )
        {
            // The mapper is fetched before anything is built, so the namespace decides every role
            // translation below.
            var mapper = childRoleMapperProvider.GetRequiredMapper(childNamespace);
            // Root roles are translated by the mapper, and ParentRootRoles holds the descriptions
            // of all root roles. Unlike FillModel, the specifier does not clear root roles here,
            // and IsLocked and ParentId are not set.
            var userModel = new EngineUserModel<EngineSubscriptionAccessModel<string>, string>
            {
                Id = user.Id,
                Subject = user.Subject,
                Name = user.Name,
                RootRoles = mapper.GetChildRootRoles(user.AllRootRoles),
                ParentRootRoles = user.AllRootRoles.ToDescriptions(),
                EmailAddress = user.EmailAddress,
            };

            var subscriptions = new List<EngineSubscriptionAccessModel<string>>();

            // Roles are mapped before the empty-roles filter. An access with parent roles that map
            // to no child roles is therefore dropped, which would not happen if the filter ran
            // first.
            IEnumerable<EngineSubscriptionAccessModel<string>> childSubAccessModels = (subAccessModels ?? new List<TSubscriptionAccessModel>())
                .Select(s => new EngineSubscriptionAccessModel<string>
                {
                    SubscriptionId = s.SubscriptionId,
                    Roles = mapper.GetChildRoles(s),
                    ParentRoles = mapper.GetParentRolesToDisplay(s),
                })
                .Where(sa => sa.Roles.Any());

            foreach (var subAccess in childSubAccessModels)
            {
                // This is the same specifier filter as in FillModel, applied to the translated
                // accesses.
                if (subscriptionSpecifier.HasValue && subAccess.SubscriptionId != subscriptionSpecifier.Value.DbSubscriptionId)
                    continue;

                subscriptions.Add(subAccess);
            }

            userModel.Subscriptions = subscriptions;

            return userModel;
        }

        public virtual ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles> ToModel(
            TApplication app,
            SubscriptionSpecifier? subscriptionSpecifier,
            IEnumerable<TSubscriptionAccessModel> subAccessModels
        )
        {
            return FillModel(app, subscriptionSpecifier, subAccessModels);
        }

        protected ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles> FillModel(
            TApplication app,
            SubscriptionSpecifier? subscriptionSpecifier,
            IEnumerable<TSubscriptionAccessModel> subAccessModels
        )
        {
            // SubscriptionId comes from the application's own specifier, not the one passed in.
            // Subscriptions starts as an empty collection so the loop below can add to it
            // directly.
            var applicationModel = new ApplicationModel<TSubscriptionAccessModel, TRoles, TRootRoles>
            {
                Id = app.Id,
                SubscriptionId = app.SubscriptionSpecifier.Specifier,
                Name = app.Name,
                RootRoles = subscriptionSpecifier.HasValue && subscriptionSpecifier.Value != SubscriptionSpecifier.Root
                    ? []
                    : app.AllRootRoles,
                Subscriptions = [],
                GrantAppId = app.GrantAppId,
                IsLocked = app.IsLocked,
            };

            var model = applicationModel;

            // A null sequence leaves Subscriptions empty. Otherwise the same rules apply as for
            // users: role-less accesses are skipped and the specifier filter is applied.
            if (subAccessModels != null)
            {
                var activeSubAccessModels =
                        subAccessModels
                            .Where(sa => sa.Roles.Any());

                foreach (var subAccess in activeSubAccessModels)
                {
                    if (subscriptionSpecifier.HasValue && subAccess.SubscriptionId != subscriptionSpecifier.Value.DbSubscriptionId)
                        continue;

                    model.Subscriptions.Add(subAccess);
                }
            }

            return model;
        }

        public virtual AgentModel ToModel(TAgent a)
        {
            return FillModel(a);
        }

        protected AgentModel FillModel(TAgent a)
        {
            // Only the Id, Name and Type common to users and applications are exposed.
            return new AgentModel
            {
                Id = a.Id,
                Name = a.Name,
                Type = a.Type,
            };
        }

        public virtual ApplicationKeyModel ToModel(
            TApplicationKey appKey)
        {
            return FillModel(appKey);
        }

        protected ApplicationKeyModel FillModel(
            TApplicationKey appKey
            )
        {
            // ExpiresOn is taken from the entity's DateExpires. Key material is not copied, only
            // its certificate thumbprint.
            return new ApplicationKeyModel
            {
                Id = appKey.Id,
                Type = appKey.Type,
                ApplicationId = appKey.ApplicationId,
                Description = appKey.Description,
                ExpiresOn = appKey.DateExpires,
                CertificateThumbprint = appKey.CertificateThumbprint,
            };
        }

        public virtual TSubscriptionAccessDetailedModel ToDetailedModel(
            TSubscriptionAccessModel? subAccess,
            TSubscription subscription
        )
        {
            // SubscriptionId always comes from the subscription, even when subAccess is present. A
            // null subAccess yields empty Roles and ParentRoles, so callers can describe a
            // subscription the agent has no access to.
            var subscriptionAccessDetailedModel = new TSubscriptionAccessDetailedModel
            {
                SubscriptionId = subscription.Id,
                Roles = subAccess?.Roles ?? [],
                ParentRoles = subAccess?.ParentRoles ?? [],
                Subscription = ToModel(subscription),
            };

            return subscriptionAccessDetailedModel;
        }

        public virtual TSubscriptionAccessModel ToModel(TSubscriptionAccess subAccess)
        {
            // A fresh model is filled through the public FillModel, which callers can also use to
            // fill a model they already created.
            var model = new TSubscriptionAccessModel();
            return FillModel(model, subAccess);
        }

        public virtual TSubscriptionAccessModel FillModel(TSubscriptionAccessModel model, TSubscriptionAccess subAccess)
        {
            // Null roles become an empty collection, but ParentRoles is copied as it stands and
            // may be null.
            model.Roles = subAccess.Roles ?? [];
            // The model's SubscriptionId is the Specifier of the access's subscription specifier.
            model.SubscriptionId = subAccess.SubscriptionSpecifier.Specifier;
            model.ParentRoles = subAccess.ParentRoles;

            return model;
        }

        public InviteModel<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> ToModel(
            Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite)
        {
            return FillModel(invite);
        }

        protected InviteModel<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles> FillModel(
            Invite<TSubscription, TAgent, TSubscriptionAccess, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles> invite)
        {
            // Only the Id, subscription, email address and authorization data of the invite are
            // exposed.
            return new InviteModel<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
            {
                Id = invite.Id,
                SubscriptionId = invite.SubscriptionSpecifier.Specifier,
                EmailAddress = invite.EmailAddress,
                InviteAuthorizationData = invite.InviteAuthorizationData,
            };
        }

        public EventModel<TEventTypes, TEntityTypes> ToModel(
            Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles> e)
        {
            return FillModel(e);
        }

        protected EventModel<TEventTypes, TEntityTypes> FillModel(
            Event<TSubscription, TAgent, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles> e)
        {
            // Every listed event field is copied one for one, including the remote address and
            // port of the request that caused it.
            return new EventModel<TEventTypes, TEntityTypes>
            {
                Id = e.Id,
                SubscriptionId = e.SubscriptionSpecifier.Specifier,
                AgentId = e.AgentId,
                Date = e.Date,
                Type = e.Type,
                EntityType = e.EntityType,
                EntityId = e.EntityId,
                Details = e.Details,
                RemoteIPAddress = e.RemoteIPAddress,
                RemotePort = e.RemotePort,
            };
        }

        public ServerSummary ToModel(Server server)
        {
            // Health values are copied as stored on the server entity, and nothing is recomputed
            // here.
            return new ServerSummary
            {
                Id = server.Id,
                Name = server.Name,
                StartDate = server.StartDate,
                LastHeartbeat = server.LastHeartbeat,
                IsHealthy = server.IsHealthy,
                FailedHealthCheck = server.FailedHealthCheck,
            };
        }

        public UserDiscoveryResponse ToUserDiscoveryResponse(bool canBeFound)
        {
            // The response only wraps the flag that the caller passes in.
            return new UserDiscoveryResponse
            {
                CanBeFound = canBeFound,
            };
        }
    }
}
