/*
 * Sets up the web host. ConfigureServices registers the SPA engine with the app's own types,
 * replaces some engine registrations, and adds client libraries, each bound to a configuration
 * section. Configure then maps the endpoints. The engine is handed three members of this class to
 * call back: ConfigureMelsanoSpa to set its options, configureDataStorage to register the SQL
 * Server and Postgres contexts, and selectAuthenticationScheme to choose an authentication scheme
 * for each request.
 */
using System;
using System.Net;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Api.Subscriptions;
using Melsano.TelreTo.Api.Users;
using Melsano.TelreTo.Api.Authorization;
using Melsano.TelreTo.Site.Services;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.DataMigrations;
using Melsano.TelreTo.Site.Jobs;
using Melsano.TelreTo.Site.Authentication;
using Hangfire.SqlServer;
using Hangfire.PostgreSql;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using System.Net.Http.Headers;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.DataStorage;
using Melsano.Spa.Engine.Services;
using Melsano.Pki.BrazilTrustServices;
using Melsano.TelreTo.Site.Commands;
using Melsano.PdfService.Client;
using Melsano.Spa.Engine.Authentication;
using Melsano.Amplia.Client;
using Melsano.TelreTo.Site.ParentIntegration;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Routing;
using RT.Comb;
using Microsoft.AspNetCore.Http.HttpResults;
using System.Linq;
using Microsoft.Extensions.FileProviders;
using Melsano.Commons.EmailSender;
using OpenTelemetry.Instrumentation.AspNetCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Npgsql.EntityFrameworkCore.PostgreSQL.Infrastructure;
using Melsano.Datavalid;

namespace Melsano.TelreTo.Site;


public class Startup {
	/// <summary>
	/// Kept so ConfigureServices and configureDataStorage can read configuration sections while
	/// services are being registered.
	/// </summary>
	public Startup(IConfiguration configuration) {
		Configuration = configuration;
	}

	public IConfiguration Configuration { get; }

	public void ConfigureServices(IServiceCollection services) {
		services.Configure<MvcOptions>(options => {
			// Added to the global filter list, so it applies to every MVC action.
			options.Filters.Add<CancellationHandlingFilter>();
		});

		// Called before AddMelsanoSpa, so its registrations come before the engine's own. Where a
		// service is resolved singly, the later registration wins.
		ServicesStartup.AddCustomSpaServices(services);

		// The type arguments tie the engine to the app's business service, repository, DbContext,
		// entities and API models. The lambda passes this instance's configuration to
		// ConfigureMelsanoSpa. The two private methods are passed as the scheme selector and the
		// data storage setup. AppInit is added as an initializer on the returned builder.
		services.AddMelsanoSpa<
			Business.BusinessService,
			Entities.EntitiesRepository,
			Entities.AppDbContext,
			RoleAuthorizationService,
			SubscriptionMapper,
			SubscriptionCache,
			MailFormatter,
			ModelConverter,
			ParentIntegrationHelper,
			PostAuthenticationMiddleware,
			Entities.Subscription,
			Entities.Agent,
			Entities.User,
			Entities.Application,
			Entities.SubscriptionAccess,
			Entities.ApplicationKey,
			SubscriptionData,
			SubscriptionModel,
			UserData,
			UserModel,
			AuthorizationData,
			RootAuthorizationData,
			SubscriptionAccessModel,
			SubscriptionAccessDetailedModel,
			Melsano.TelreTo.Api.EventTypes,
			Melsano.TelreTo.Api.EntityTypes,
			Melsano.TelreTo.Api.ErrorCodesV2,
			Melsano.TelreTo.Api.Roles,
			Melsano.TelreTo.Api.RootRoles,
			Melsano.TelreTo.Api.Permissions,
			BlobStorageFolders
			>(services, Configuration, options => ConfigureMelsanoSpa(Configuration, options), null, null, null, selectAuthenticationScheme, configureDataStorage, null)
		.AddInitializer<AppInit>();

		// First throws if no ISystemInfoProvider was registered, so this must run after
		// AddMelsanoSpa. Removing the earlier registration before adding AppSystemInfoProvider
		// leaves it as the only one.
		services.Remove(services.First(sd => sd.ServiceType == typeof(ISystemInfoProvider)));
		services.AddSingleton<ISystemInfoProvider, AppSystemInfoProvider>();
		// As a post-configure step, GeneralConfigPostConfigurator runs after every Configure call
		// for the engine's GeneralConfig options.
		services.AddSingleton<IPostConfigureOptions<Melsano.Spa.Engine.Configuration.GeneralConfig>, GeneralConfigPostConfigurator>();
		// 073 (the FaceTec engine library) carries another site's SDK files controller on the routes of the site's own
		// FaceTecSdkFilesController (every SDK file route matched both): its part is left out.
		services.AddControllers().ConfigureApplicationPartManager(m => m.ApplicationParts.Remove(m.ApplicationParts.FirstOrDefault(p => p.Name == "Melsano.FaceTec.Engine")!));

		// Unlike AddCustomSpaServices above, this batch runs after the engine, so its
		// registrations come later in the collection.
		ServicesStartup.AddAppServices(services, Configuration);

		services.AddAppConfiguration(Configuration);

		JobsStartup.AddAppJobs(services);

		DataMigrationsStartup.AddDataMigrations(services);

		services.AddHttpClient();

		// Each library here is bound to the section of the same name. A missing section binds
		// nothing, so the option values keep their defaults.
		services.AddBrazilTrustServices()
			.Configure(Configuration.GetSection("TrustServices"));

		services.AddAmplia()
			.Configure(Configuration.GetSection("Amplia"));

		services.AddCommandLineTool()
			.AddCommand<TestTimestampProviderCommand>();

		services.AddPdfService()
			.Configure(Configuration.GetSection("PdfService"));

        // Both objects are built by hand rather than by the container, because
        // ConfigureHttpClients must add registrations while the collection is still open. The same
        // configurator instance then serves as the options setup.
        var timestampConfigurator = new TimestampConfigurator(Configuration.GetSection("Timestamp"));
        var timestampManager = new TimestampManager(timestampConfigurator);

        services.AddSingleton<IConfigureOptions<TimestampOptions>>(timestampConfigurator);
        services.AddSingleton<TimestampManager>(timestampManager);
        // Must stay inside ConfigureServices, since it writes to the service collection.
        timestampManager.ConfigureHttpClients(services);

		services.AddDatavalid()
			.Configure(Configuration.GetSection("Datavalid"));

		MongoConventionPackConfigurator.Configure();

        // Makes ASP.NET Core request spans record the exceptions thrown while handling a request.
        services.Configure<AspNetCoreTraceInstrumentationOptions>(opt => {
            opt.RecordException = true;
        });
    }

	/// <summary>
	/// Static and accepting a null configuration, so it can be called without one. In that case
	/// only the fixed values are set and PublicUploadEnabled keeps its default.
	/// </summary>
	public static void ConfigureMelsanoSpa(IConfiguration? configuration, MelsanoSpaOptions options) {
		options.ProductName = "Melsano TelreTo Core";
		options.SpaDevelopmentServerPort = 4225;

		options.CacheRequestAgent = true;

		if (configuration != null) {
			var config = new AppGeneralConfig();
			configuration.GetGeneralSection().Bind(config);
			// Inverts the flag. A missing setting binds false, which gives PublicUploadEnabled =
			// true.
			options.PublicUploadEnabled = !config.DisableUploadsOnPublicValidation;
		}
	}

	/// <summary>
	/// Both providers follow the same schema rules. EF migration history goes into DatabaseSchema
	/// when it is set. Hangfire uses HangfireDatabaseSchema, then falls back to DatabaseSchema, and
	/// otherwise keeps its own default. For example, DatabaseSchema "app" with no Hangfire schema
	/// puts both in "app".
	/// </summary>
	private void configureDataStorage(DataStorageBuilder<AppDbContext> dbBuilder) {

		var appConfig = new AppGeneralConfig();
		Configuration.GetSection("General").Bind(appConfig);

		dbBuilder.AddSqlServer<SqlServerDbContext>(
			options => {
				// IsNullOrEmpty makes an empty configured string count as unset.
				if (!string.IsNullOrEmpty(appConfig.DatabaseSchema)) {
					options.MigrationsHistoryTable("__EFMigrationsHistory", appConfig.DatabaseSchema);
				}
			},
			null,
			options => {
				if (!string.IsNullOrEmpty(appConfig.HangfireDatabaseSchema)) {
					options.SchemaName = appConfig.HangfireDatabaseSchema;
				} else if (!string.IsNullOrEmpty(appConfig.DatabaseSchema)) {
					options.SchemaName = appConfig.DatabaseSchema;
				}
			},
			true
		).AddPostgres<PostgresDbContext>(
			options => {
				if (!string.IsNullOrEmpty(appConfig.DatabaseSchema)) {
					options.MigrationsHistoryTable("__EFMigrationsHistory", appConfig.DatabaseSchema);
				}
			},
			null,
			options => {
				if (!string.IsNullOrEmpty(appConfig.HangfireDatabaseSchema)) {
					options.SchemaName = appConfig.HangfireDatabaseSchema;
				} else if (!string.IsNullOrEmpty(appConfig.DatabaseSchema)) {
					options.SchemaName = appConfig.DatabaseSchema;
				}
			},
			false
		);
	}

	/// <summary>
	/// Parameters here come from the built container, so AppGeneralConfig arrives through IOptions
	/// rather than being bound by hand as above.
	/// </summary>
	public void Configure(IApplicationBuilder app, ILogger<Startup> logger, IOptions<AppGeneralConfig> appConfig) {
		logger.LogDebug("Configuring app");

		app.UseMelsanoSpa(endpoints => {
			// With the flag off, no route is added for "/".
			if (appConfig.Value.UseCustomStaticHomePage) {
				endpoints.MapControllerRoute(name: "default", pattern: "/", defaults: new { controller = "Home", action = "Index" });
			}

			// RequireAuthorization covers only the controllers mapped by this call, not the
			// conventional home route above.
			endpoints.MapControllers().RequireAuthorization();
		});
	}

	/// <summary>
	/// Picks the authentication scheme from request headers. An X-Api-Key header wins over
	/// Authorization, even when both are present. A null result leaves the choice to the engine.
	/// </summary>
	private string? selectAuthenticationScheme(HttpContext context) {
		if (context.Request.Headers.ContainsKey("X-Api-Key")) {
			return "ApiKey";
		}

		if (context.Request.Headers.ContainsKey("Authorization") && AuthenticationHeaderValue.TryParse(context.Request.Headers["Authorization"], out var authorizationHeader)) {
			// A Bearer token selects ApiKey only when it parses as a StructuredApiKey. Any other
			// Bearer token returns null.
			if (authorizationHeader.Scheme == "Bearer" && StructuredApiKey.TryParse(authorizationHeader.Parameter, out _)) {
				return "ApiKey";
			}

			// Any other header is left to the engine's selector, which forwards to the header's own
			// scheme only when it is registered.
			return null;
		}

		// Reached when there is no Authorization header, or when it fails to parse. The choice is
		// then also left to the engine.
		return null;
	}
}
