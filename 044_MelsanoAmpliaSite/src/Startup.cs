/*
 * Wires the site's dependency injection and request pipeline. ConfigureServices registers the
 * Melsano SPA engine with the app's concrete entity, model and enum types, and hands it the static
 * options delegate plus the data storage and email sender callbacks. It then adds AppInit as an
 * initializer, registers the app's own services, mostly bound to named configuration sections, and
 * registers the command-line commands. Configure only decides, from UseCustomStaticHomePage, which
 * endpoint routes to pass to UseMelsanoSpa.
 */
using System;
using System.Linq;
using System.Net.Http;
using Hangfire;
using Hangfire.PostgreSql;
using Hangfire.SqlServer;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Site.Authentication;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Commands;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Jobs;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.ParentIntegration;
using Melsano.Amplia.Site.Services;
using Melsano.AmpliaRegNg.Client;
using Melsano.Commons.EmailSender;
using Melsano.Commons.EmailSender.MailKit;
using Melsano.Commons.NtpSync;
using Melsano.Commons.SmsSender;
using Melsano.Commons.Whatsapp;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.DataStorage;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using RT.Comb;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace Melsano.Amplia.Site
{
    public class Startup
	{
		public Startup(IConfiguration configuration)
		{
			Configuration = configuration;
		}

		public IConfiguration Configuration { get; }

		public void ConfigureServices(IServiceCollection services)
		{
			// The type arguments are positional, so their order must match AddMelsanoSpa's generic
			// parameter list; the two callbacks are passed by parameter name.
			services
				.AddMelsanoSpa<
					BusinessService,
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
					BlobStorageFolders>(
					services, Configuration, ConfigureMelsanoSpa,
					configureDataStorage: configureDataStorage,
					configureEmailSender: configureEmailSender
				)
				.AddInitializer<AppInit>();

			// build email settings from configuration
			services
				.AddEmailSender()
				.Configure(Configuration.GetSection("Email"));

			// build SMS settings from configuration
			services
				.AddSmsSender(options =>
				{
				})
				.AddAllProviders()
				.Configure(Configuration.GetSection("SMS"));

			// add key store providers and services
			services.AddKeyStores();

			// add certificate formatting services
			services.AddCertificateFormatting();

			// add jobs providers
			services.AddJobs();

			// add app services
			services.AddAppServices();

			// other services
			services.AddAppConfiguration(Configuration);

			// add swagger configurator service
			services.AddSingleton<IConfigureOptions<SwaggerGenOptions>, AppSwaggerConfigurator>();

			// add AmpliaReg integration
			services
				.AddAmpliaReg()
				.Configure(Configuration.GetSection("AmpliaReg"));

			// add ntp sync integration
			services
				.AddNtpSync()
				.Configure(Configuration.GetSection("Ntp"));

			// add whatsapp services
			services
				.AddWhatsappServices()
				.Configure(Configuration.GetSection("WhatsApp"));

			// add command line tool
			services
				.AddCommandLineTool()
				.AddCommand<CheckBlobStorageIntegrityCommand>()
				.AddCommand<DeleteOrphanedManagedCertificateKeysCommand>()
				.AddCommand<KeyStoreBenchmarkCommand>()
				.AddCommand<PropagateCACertsCommand>()
				.AddCommand<RepairBlobStorageCommand>()
				.AddCommand<CheckKeyStorePartitionsLockCommand>();
		}

		/// <summary>
		/// Static so it can be passed as a delegate to AddMelsanoSpa.
		/// </summary>
		public static void ConfigureMelsanoSpa(MelsanoSpaOptions options)
		{
			options.ProductName = "Melsano Amplia";
			options.SpaDevelopmentServerPort = 4200;

			options.FixImplicitAppDiscriminator = true;
		}

		/// <summary>
		/// Registers both database providers.
		/// </summary>
		void configureDataStorage(DataStorageBuilder<AppDbContext> dbBuilder)
		{
			// Each provider gets its own context type, SqlServerDbContext and PostgresDbContext,
			// next to the AppDbContext type the builder is typed on.
			dbBuilder
				.AddSqlServer<SqlServerDbContext>()
				.AddPostgres<PostgresDbContext>();
		}

		void configureEmailSender(IEmailSenderBuilder builder)
		{
			// we add a default MailKit hanlder. subsequent Configure() calls may cause it to be reconfigured
			builder.AddMailKit();
		}

		public void Configure(IApplicationBuilder app, ILogger<Startup> logger, IOptions<AppGeneralConfig> appConfig)
		{
			logger.LogDebug("Configuring app");

			// Stays null when UseCustomStaticHomePage is false, and null is then what
			// UseMelsanoSpa receives.
			Action<IEndpointRouteBuilder>? endpointsBuilder = null;
			if (appConfig.Value.UseCustomStaticHomePage)
			{
				endpointsBuilder = endpoints =>
					{
						// Maps the site root "/" conventionally to the Home controller's Index
						// action.
						endpoints.MapControllerRoute(
							name: "default",
							pattern: "/",
							defaults: new
							{
								controller = "Home",
								action = "Index",
							}
						);

						// RequireAuthorization covers only the attribute-routed controllers mapped
						// here; the conventional "/" route above gets no authorization requirement
						// from this code.
						endpoints.MapControllers().RequireAuthorization();
					};
			}

			app.UseMelsanoSpa(endpointsBuilder);
		}
	}
}
