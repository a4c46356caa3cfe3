/*
 * Registers the engine's authorization pieces: the subscription mapper and role authorization
 * service as singletons, four authorization handlers, a Hangfire dashboard filter, and the
 * authorization policies. Policies only hold requirement objects, which ASP.NET Core evaluates by
 * running the registered IAuthorizationHandler instances. The generic parameters carry the
 * application's own entity, role and permission types so every service and handler closes over the
 * same set.
 */
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Microsoft.Extensions.DependencyInjection;

public static class MelsanoAuthorizationServiceCollectionExtensions
{
    /// <summary>
    /// TPermissions has no enum constraint, but Enum.GetNames below throws ArgumentException for a
    /// non-enum type, and that surfaces when the authorization options are first built, not at this
    /// call.
    /// </summary>
    public static IServiceCollection AddEngineAuthorization<
        TRoleAuthorizationService,
        TSubscriptionMapper,
        TSubscription,
        TAgent,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TAuthorizationData,
        TRootAuthorizationData,
        TSubscriptionAccessModel,
        TEventTypes,
        TEntityTypes,
        TRoles,
        TRootRoles,
        TPermissions>(
        this IServiceCollection services
    )
        where TRoleAuthorizationService : EngineRoleAuthorizationService<
            TSubscriptionMapper,
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TEntityTypes,
            TRoles,
            TRootRoles,
            TPermissions>

        where TSubscriptionMapper : EngineSubscriptionMapper<
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEntityTypes,
            TRoles,
            TRootRoles>

        where TSubscription : EngineSubscription, ISubscription

        where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
        where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()

        where TSubscriptionAccess : EngineSubscriptionAccess<
            TSubscription,
            TRoles>, new()

        where TApplicationKey : EngineApplicationKey<
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>, new()

        where TAuthorizationData: EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData: EngineRootAuthorizationData<TRootRoles>, new()

        where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
        
    {
        //Services
        services.AddSingleton<TSubscriptionMapper>();
        // Both are singletons, so a singleton handler below that takes either in its constructor
        // shares one instance for the app's lifetime.
        services.AddSingleton<TRoleAuthorizationService>();

        //Authorization Handlers
        services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, IsAuthenticatedHandler>();
        // Repeated AddSingleton calls for one service type add registrations instead of replacing
        // them, so all four handlers resolve together as IEnumerable<IAuthorizationHandler>;
        // calling this method twice registers each twice.
        services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, HasBasicAccessHandler<TRoleAuthorizationService, TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions>>();
        // TEventTypes is used only here and carries no constraint in this method.
        services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, HasPermissionRequirementHandler<TRoleAuthorizationService, TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>>();
        services.AddSingleton<Microsoft.AspNetCore.Authorization.IAuthorizationHandler, IsParentIntegrationDisabledRequirementHandler>();

        //Hangfire Dashboard Authorization Filter
        services.AddSingleton<Hangfire.Dashboard.IDashboardAuthorizationFilter, HangfireDashboardAuthorizationFilter>();

        //Authorization Policies
        var authenticatedPolicy = new AuthorizationPolicyBuilder()
            .AddRequirements(new IsAuthenticatedRequirement())
            .Build();

        // The delegate runs when AuthorizationOptions are first resolved, not now; the
        // authenticated policy built above is one instance reused as the default.
        services.AddAuthorization(options =>
        {
            //Default: authenticated
            options.DefaultPolicy = authenticatedPolicy;

            //Basic Authorization
            options.AddPolicy("HasBasicPermissions", policy =>
            {
                // An endpoint naming a policy does not also get the default one, so this policy
                // checks HasBasicAccessRequirement alone, without IsAuthenticatedRequirement.
                policy.Requirements.Add(new HasBasicAccessRequirement());
            });

            //Parent Integration Disabled
            options.AddPolicy("EnsureParentIntegrationDisabledForAgents", policy =>
            {
                policy.Requirements.Add(new IsParentIntegrationDisabledRequirement(requireAlsoForApplications: true));
            });

            options.AddPolicy("EnsureParentIntegrationDisabledForUsers", policy =>
            {
                // Differs from the previous policy only in requireAlsoForApplications being false.
                policy.Requirements.Add(new IsParentIntegrationDisabledRequirement(requireAlsoForApplications: false));
            });

            // Two policies are added for each permission name, one checked on the request's
            // subscription and one on the root subscription. For example, 3 permissions give 6
            // policies. Each name gets its own, so an alias (a name sharing another's value) is
            // found under the name its callers ask for.
            foreach (var name in Enum.GetNames(typeof(TPermissions)))
            {
                // Parse maps the name to its value; for an enum declaring Read = 1 and View = 1,
                // both names give 1, so their policies hold equal requirements.
                var permission = (TPermissions)Enum.Parse(typeof(TPermissions), name);
                foreach (var onRoot in new[] { false, true })
                {
                    var requirement = new HasPermissionRequirement<TPermissions>(
                        requiredPermission: permission,
                        onRoot: onRoot
                    );

                    // Callers must use Policies.FormatPolicyName with the same flag to refer to
                    // these policies.
                    var fullPolicyName = Policies.FormatPolicyName(name, onRoot);

                    // AddPolicy runs this builder at once, and requirement is declared inside the
                    // loop body, so each policy keeps its own instance rather than the last one
                    // made.
                    options.AddPolicy(fullPolicyName, policy =>
                    {
                        policy.Requirements.Add(requirement);
                    });
                }
            }
        });

        // Returns the same collection for chaining.
        return services;
    }
}
