/*
 * Wires up request authentication for the engine. A policy scheme named spa-custom is the default
 * and, per request, forwards to an externally chosen scheme, to ApiKey when that header is
 * present, to the scheme named in the Authorization header, or to a fallback set by the Oidc
 * configuration. API key, app token and root token schemes are always added; JWT bearer only with
 * OIDC enabled, and introspection only when mock authentication is also off. Selector builds an
 * external chooser that sends opaque bearer tokens to introspection.
 */
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authentication;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Net.Http.Headers;

namespace Microsoft.Extensions.DependencyInjection;

public static class MelsanoAuthenticationServiceCollectionExtensions
{
    /// <summary>
    /// Passed to AddAuthentication as the default scheme and also used as the policy scheme's name,
    /// so authentication, challenge and forbid calls that name no scheme go through its forwarding.
    /// </summary>
    public const string SpaCustomPolicyScheme = "spa-custom";
    /// <summary>
    /// Name under which introspection is registered when OIDC is on and mock authentication off,
    /// and the default target of Selector.ForwardReferenceToken.
    /// </summary>
    public const string IntrospectionScheme = "introspection";

    /// <summary>
    /// authenticationSchemeSelector is asked first on every request and wins whenever it returns a
    /// name; null leaves the choice to the built-in checks. authenticationSetupAction gets the
    /// builder after all built-in schemes are added.
    /// </summary>
    public static IServiceCollection AddEngineAuthentication<
        TBusinessService,
        TEntitiesRepository,
        TAppDbContext,
        TRoleAuthorizationService,
        TSubscriptionMapper,
        TSubscriptionCache,
        TParentIntegrationHelper,
        TPostAuthenticationMiddleware,
        TSubscription,
        TAgent,
        TUser,
        TApplication,
        TSubscriptionAccess,
        TApplicationKey,
        TSubscriptionData,
        TSubscriptionModel,
        TUserData,
        TAuthorizationData,
        TRootAuthorizationData,
        TSubscriptionAccessModel,
        TSubscriptionAccessDetailedModel,
        TUserModel,
        TEventTypes,
        TEntityTypes,
        TErrorCodes,
        TRoles,
        TRootRoles,
        TPermissions>(
        this IServiceCollection services, 

        IConfiguration Configuration,

        Action<AuthenticationBuilder>? authenticationSetupAction = null,
        
        Func<HttpContext, string?>? authenticationSchemeSelector = null
    )
        where TBusinessService : class, IBusinessService<
            TSubscription, 
            TAgent, 
            TUser, 
            TApplication, 
            TSubscriptionAccess, 
            TApplicationKey,
            TSubscriptionData,
            TSubscriptionModel,
            TUserData,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel, 
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles,
            TPermissions>

        where TEntitiesRepository: EngineEntitiesRepository<
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes, 
            TRoles,
            TRootRoles>

        where TAppDbContext: EngineDbContext<
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes, 
            TRoles,
            TRootRoles>

        where TRoleAuthorizationService: EngineRoleAuthorizationService<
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

        where TSubscriptionMapper: EngineSubscriptionMapper<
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

        where TSubscriptionCache: EngineSubscriptionCache<
            TEntitiesRepository,
            TAppDbContext,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TAuthorizationData,
            TRootAuthorizationData,
            TEventTypes,
            TEntityTypes,
            TRoles,
            TRootRoles>

        where TParentIntegrationHelper: EngineParentIntegrationHelper<
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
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
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions>

        where TPostAuthenticationMiddleware: EnginePostAuthenticationMiddleware<
            TBusinessService,
            TEntitiesRepository,
            TAppDbContext,
            TRoleAuthorizationService,
            TSubscriptionMapper,
            TSubscriptionCache,
            TParentIntegrationHelper,
            TSubscription,
            TAgent,
            TUser,
            TApplication,
            TSubscriptionAccess,
            TApplicationKey,
            TSubscriptionData,
            TSubscriptionModel,
            TUserData,
            TUserModel,
            TAuthorizationData,
            TRootAuthorizationData,
            TSubscriptionAccessModel,
            TSubscriptionAccessDetailedModel,
            TEventTypes,
            TEntityTypes, 
            TErrorCodes,
            TRoles,
            TRootRoles,
            TPermissions>

        where TSubscription : EngineSubscription, ISubscription

        where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
        where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
        where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()

        where TSubscriptionAccess: EngineSubscriptionAccess<
            TSubscription,
            TRoles>, new()

        where TApplicationKey: EngineApplicationKey<
            TSubscription,
            TAgent,
            TApplication,
            TSubscriptionAccess,
            TEntityTypes,
            TRoles,
            TRootRoles>, new()

        where TSubscriptionData: class

        where TSubscriptionModel: EngineSubscriptionModel, new()

        where TUserData: EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>

        where TAuthorizationData: EngineAuthorizationData<TRoles>, new()
        where TRootAuthorizationData: EngineRootAuthorizationData<TRootRoles>, new()

        where TSubscriptionAccessModel: EngineSubscriptionAccessModel<TRoles>, new()

        where TSubscriptionAccessDetailedModel: TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()

        where TUserModel: EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    {
        //Rights management
        services.AddSingleton<IApiKeyHasher, ApiKeyHasher>();
        // Scoped, so each request scope gets its own validator over the repository and DbContext
        // types it is closed over.
        services.AddScoped<IApiKeyValidator, ApiKeyValidator<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>>();
        // Registered under the same interface that UseEnginePostAuthentication hands to
        // UseMiddleware, so the type supplied as TPostAuthenticationMiddleware is the one that
        // pipeline step resolves.
        services.AddScoped<IPostAuthenticationMiddleware, TPostAuthenticationMiddleware>();

        //Authentication (use custom scheme selector to forward to either token or oidc authentication)
        services.AddSingleton<IConfigureOptions<JwtBearerOptions>, JwtBearerConfigurator>();
        // Both configurators are registered as options setups for these option types, which is why
        // the scheme registrations below pass no settings of their own.
        services.AddSingleton<IConfigureOptions<global::IdentityModel.AspNetCore.OAuth2Introspection.OAuth2IntrospectionOptions>, OAuth2InstrospectionConfigurator>();

        // Read once at registration, and a missing Oidc section yields a default OidcConfig; its
        // flags then fix which schemes exist for the app's lifetime.
        var oidcConfig = Configuration.GetSection("Oidc").Get<OidcConfig>() ?? new OidcConfig();
        var authBuilder = services.AddAuthentication(SpaCustomPolicyScheme)
        .AddPolicyScheme(SpaCustomPolicyScheme, "SPA Custom Authentication Scheme Handler", options =>
        {
            // Used whenever the selector below returns null. For example, with OIDC off and
            // neither header present, the request is authenticated by RootToken.
            options.ForwardDefault = oidcConfig.Enabled ? JwtBearerDefaults.AuthenticationScheme : "RootToken";   //If OIDC authentication is not enabled, we expect a root token
            // Checks run in a fixed order and the first match wins: external selector, then
            // X-Api-Key, then Authorization. A request carrying both X-Api-Key and Authorization:
            // Bearer goes to ApiKey.
            options.ForwardDefaultSelector = context =>
            {
                var scheme = authenticationSchemeSelector?.Invoke(context);
                if (scheme != null)
                {
                    return scheme;
                }

                // Prefer API key when present
                if (context.Request.Headers.ContainsKey("X-Api-Key"))
                {
                    // Only the header's presence is checked here, so even an empty X-Api-Key value
                    // routes to ApiKey.
                    return "ApiKey";
                }

                // Returns the header's own scheme word, for example "Bearer", as the target scheme
                // name. A scheme word that matches no registered scheme falls through to the default.
                if (context.Request.Headers.ContainsKey("Authorization") && AuthenticationHeaderValue.TryParse(context.Request.Headers["Authorization"], out var bearerToken))
                {
                    // Resolved from the request's services, so schemes added by
                    // authenticationSetupAction are visible too.
                    var schemeProvider = context.RequestServices.GetRequiredService<IAuthenticationSchemeProvider>();
                    // The selector is synchronous, so the lookup is waited on. Example:
                    // Authorization: Bearer xyz returns Bearer when OIDC is on, since the JWT
                    // scheme is registered under that name; with OIDC off no Bearer scheme exists
                    // and the request falls to RootToken.
                    if (schemeProvider.GetSchemeAsync(bearerToken.Scheme).GetAwaiter().GetResult() != null)
                    {
                        return bearerToken.Scheme;
                    }
                }

                return null;    //Use default behavior
            };
        })
        .AddApiKey<TSubscription, TSubscriptionAccess, TEventTypes, TEntityTypes, TRoles, TRootRoles>()
        .AddAppToken<TSubscription, TEventTypes, TEntityTypes, TRoles>()
        .AddRootToken<TSubscription, TEventTypes, TEntityTypes, TRoles>();

        if (oidcConfig.Enabled)
        {
            // Registered under Bearer, the same word the Authorization header branch returns,
            // which is how plain bearer tokens reach it.
            authBuilder.AddJwtBearer(JwtBearerDefaults.AuthenticationScheme, options =>
            {
                //Options are configured by JwtBearerConfigurator
            });

            if (!oidcConfig.EnableMockAuthentication)       //This is placed after DefaultScheme.ForwardDefault, so that it is never used for mock authentication
            {
                // A normal Bearer header maps to the JWT scheme instead, so opaque tokens reach
                // introspection through the external selector, as Selector.ForwardReferenceToken
                // provides.
                authBuilder.AddOAuth2Introspection(IntrospectionScheme);        //Options are configured by OAuth2InstrospectionConfigurator
            }
        }

        // Runs last, so schemes added here are found by name in the Authorization header branch at
        // request time.
        authenticationSetupAction?.Invoke(authBuilder);   //Authentication schemes may be configured externally

        return services;
    }
    /// <summary>
    /// Adds only the middleware step; its place relative to the authentication middleware is set by
    /// where the caller invokes this in the pipeline.
    /// </summary>
    public static IApplicationBuilder UseEnginePostAuthentication(
        this IApplicationBuilder app)
    {
        app.UseMiddleware<IPostAuthenticationMiddleware>();

        return app;
    }
}
public static class Selector
{
    /// <summary>
    /// A compact-form JWT contains dots, so a bearer credential without one is sent to
    /// introspection: Bearer abc123 returns introspection, Bearer aaa.bbb.ccc returns null. Passed
    /// as the external selector, this runs before the X-Api-Key check, so an opaque bearer token
    /// wins over an API key.
    /// </summary>
    public static Func<HttpContext, string>? ForwardReferenceToken(string introspectionScheme = MelsanoAuthenticationServiceCollectionExtensions.IntrospectionScheme)
    {
        return context => {

            (var scheme, var credential) = GetSchemeAndCredential(context);

            // The scheme comparison ignores case, so bearer and BEARER match too; an absent header
            // gives an empty scheme and returns null.
            if (scheme.Equals("Bearer", StringComparison.OrdinalIgnoreCase) && !credential.Contains('.'))
            {
                return introspectionScheme;
            }

            return null;    //Use default behavior
        };
    }

    /// <summary>
    /// Returns two empty strings unless the first Authorization value splits into exactly two
    /// words, with repeated spaces dropped. Bearer abc gives (Bearer, abc); Bearer alone or Bearer
    /// a b gives empty strings.
    /// </summary>
    public static (string scheme, string credential) GetSchemeAndCredential(HttpContext context)
    {
            var authHeader = context.Request.Headers["Authorization"].FirstOrDefault();
            if (string.IsNullOrEmpty(authHeader)) return ("", "");

            var parts = authHeader.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2) return ("", "");

            return (parts[0], parts[1]);
    }
}
