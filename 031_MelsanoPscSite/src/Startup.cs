/*
 * ASP.NET Core startup for the site. ConfigureServices gives the shared SPA engine the app's
 * entity, model and enum types, plus callbacks for data storage, bearer-scheme registration and
 * per-request scheme choice. It then adds jobs, app services, configuration, OpenIddict,
 * TrustArbitrator, Amplia, extra sign-in options and command-line commands. Configure hands the
 * whole pipeline to UseMelsanoSpa. The two authentication callbacks work as a pair: one decides
 * what "Bearer" means, and the other sends unrecognised Authorization schemes to RootToken.
 */
using Grant.Id.Client;
using Melsano.Commons.EmailSender;
using Melsano.Commons.TrustArbitrator;
using Melsano.Commons.TrustArbitrator.All;
using Melsano.Psc.Api;
using Melsano.Psc.Api.Authorization;
using Melsano.Psc.Api.Subscriptions;
using Melsano.Psc.Api.Users;
using Melsano.Psc.Site.Authentication;
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Commands;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Jobs;
using Melsano.Psc.Site.ParentIntegration;
using Melsano.Psc.Site.Services;
using Melsano.Psc.Site.Services.OpendIddict;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.DataStorage;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;

namespace Melsano.Psc.Site
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        /// <summary>
        /// Each service family below is registered once; the generic arguments to AddMelsanoSpa bind
        /// the app's own entity, model and enum types into the shared SPA engine.
        /// </summary>
        public void ConfigureServices(IServiceCollection services)
        {
            // Callbacks are passed by position: OpenIddict entity registration on the DbContext
            // options, then addOAuthBearerScheme, selectAuthenticationScheme and
            // configureDataStorage. The two nulls pass nothing for those parameters.
            services
                .AddMelsanoSpa<BusinessService,
                           EntitiesRepository,
                           AppDbContext,
                           RoleAuthorizationService,
                           SubscriptionMapper,
                           SubscriptionCache,
                           MailFormatter,
                           ModelConverter,
                           ParentIntegrationHelper,
                           PostAuthenticationMiddleware,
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
                           BlobStorageFolders>(Configuration,
                                               options =>
                                               {
                                                   options.ProductName = "PSC";
                                                   options.SpaDevelopmentServerPort = 4292;
                                               },
                                               dbOptions => { OpenIddictEntityFrameworkCoreHelpers.UseOpenIddict<PscApplication, PscAuthorization, PscScope, PscToken, Guid>(dbOptions); },
                                               null,
                                               addOAuthBearerScheme,
                                               selectAuthenticationScheme, configureDataStorage,
                                               null
                                               )
                .AddInitializer<AppInit>();

            services.AddJobs();
            services.AddAppServices();
            services.AddAppConfiguration(Configuration);
            // Registered as IConfigureOptions, so AppSwaggerConfigurator adjusts the Swagger
            // generation options when they are built.
            services.AddSingleton<IConfigureOptions<Swashbuckle.AspNetCore.SwaggerGen.SwaggerGenOptions>, AppSwaggerConfigurator>();

            // Uses the same five type arguments as the UseOpenIddict call in the database options
            // above; keep the two in step.
            services.AddCustomOpenIddict<PscApplication, PscAuthorization, PscScope, PscToken, Guid>(Configuration);

            // Registers all TrustArbitrator providers, then binds the TrustArbitrator
            // configuration section.
            services.AddTrustArbitrator()
                    .AddAll()
                    .Configure(Configuration.GetSection("TrustArbitrator"));

            services.AddAmplia().Configure(Configuration.GetAmpliaSection());

            services.ConfigureOptions<GrantIdAdditionalOptionsConfigurator>();

            // Commands available to the command-line tool; adding a command means another
            // AddCommand call here.
            services.AddCommandLineTool()
                    .AddCommand<GenerateCertificateCommand>()
                    .AddCommand<IssueCertificateCommand>()
                    .AddCommand<GetMobileDiagnosticSeed>()
                    .AddCommand<TestCmsSignatureCommand>();
        }

        public void Configure(IApplicationBuilder app, ILogger<Startup> logger)
        {
            logger.LogDebug("Configuring app");
            // All middleware comes from the engine; the app adds none of its own here.
            app.UseMelsanoSpa();
        }

        private void configureDataStorage(DataStorageBuilder<AppDbContext> dbBuilder)
        {
            // Both SQL Server and PostgreSQL contexts are registered. They differ only in the
            // final flag, true for SQL Server and false for PostgreSQL, and the engine gives that
            // flag its meaning.
            dbBuilder.AddSqlServer<SqlServerDbContext>(null, null, null, true)
                     .AddPostgres<PostgresDbContext>(null, null, null, false);
        }

        /// <summary>
        /// The engine sends a "Bearer" header to the scheme of that name, which it registers only with OIDC on (Grant ID's
        /// tokens). Without it the bearer tokens are the site's own OAuth server's: "Bearer" forwards to the OpenIddict
        /// validation that validates them.
        /// </summary>
        private void addOAuthBearerScheme(AuthenticationBuilder authentication)
        {
            // A missing Oidc section falls back to a default OidcConfig, and that default's
            // Enabled value then decides.
            if (!(Configuration.GetSection("Oidc").Get<OidcConfig>() ?? new OidcConfig()).Enabled)
            {
                // A policy scheme authenticates nothing itself; ForwardDefault sends every
                // operation to OpenIddict validation.
                authentication.AddPolicyScheme("Bearer", null, options => options.ForwardDefault = OpenIddict.Validation.AspNetCore.OpenIddictValidationAspNetCoreDefaults.AuthenticationScheme);
            }
        }

        /// <summary>
        /// Schemes that keep their own name. Any other Authorization scheme is mapped to RootToken
        /// below.
        /// </summary>
        private static readonly HashSet<string> authorizationHeaderSchemes = new HashSet<string>(
                    new[] { "Bearer", "ApiKey", "AppToken", "RootToken" }
                    );
        /// <summary>
        /// Examples: "Authorization: Bearer abc" returns null, "Authorization: Custom xyz" returns
        /// RootToken, and any request with X-Api-Key returns null whatever its Authorization
        /// header. The set uses the default case-sensitive comparer, so "bearer abc" also maps to
        /// RootToken.
        /// </summary>
        private static string selectAuthenticationScheme(HttpContext context)
        {
            var requestHeaders = context.Request.Headers;

            // x-api-key means the client is expected to use ApiKeys
            if (!requestHeaders.ContainsKey("X-Api-Key"))
            {
                // search for an Authorization header 
                var authorizationHeader = requestHeaders[HeaderNames.Authorization];
                // TryParse fails on a missing or malformed header, which also leads to the null
                // result.
                if (AuthenticationHeaderValue.TryParse(authorizationHeader, out var authHeader)
                    && !authorizationHeaderSchemes.Contains(authHeader.Scheme))
                {
                    return "RootToken";
                }
            }

            // default for string is null, so no scheme is picked by this selector.
            return default;
        }

    }
}
