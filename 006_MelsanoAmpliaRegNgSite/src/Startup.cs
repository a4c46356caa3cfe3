/*
 * Sets up the site's dependency injection and request pipeline. ConfigureServices first registers
 * the SPA engine with the site's entity, model and enumeration types, its data storage and email
 * hooks, and AppInit. It then adds messaging, jobs, validators, authentication, authorization,
 * Swagger settings and several external clients, each bound to its own configuration section.
 * Configure hands the whole pipeline to the engine. ConfigureMelsanoSpa is public and static so
 * Program's standby path can apply the same product settings without building services.
 */
using System.ServiceModel;
using Hangfire;
using Hangfire.PostgreSql;
using Hangfire.SqlServer;
using Melsano.Amplia.Client;
using Melsano.Audit.Client;
using Melsano.AmpliaRegNg.Site.Authentication;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Validators;
using Melsano.Commons.EmailSender;
using Melsano.Commons.NtpSync;
using Melsano.Commons.SmsSender;
using Melsano.Commons.TrustArbitrator;
using Melsano.Commons.TrustArbitrator.All;
using Melsano.Commons.Whatsapp;
using Melsano.PdfService.Client;
using Melsano.SerproClient;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.DataStorage;
using Melsano.Spa.Engine.Services;
using Melsano.AmpliaRegNg.Site.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using Melsano.TelreTo.Client;
using Swashbuckle.AspNetCore.SwaggerGen;
using ModelConverter = Melsano.AmpliaRegNg.Site.Services.ModelConverter;

namespace Melsano.AmpliaRegNg.Site;

public class Startup
{
    public IConfiguration Configuration { get; }

    public Startup(IConfiguration configuration)
    {
        Configuration = configuration;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        // The type arguments are positional and must follow the order AddMelsanoSpa declares. The
        // null arguments leave those engine hooks unset, and the two private methods are passed as
        // callbacks rather than called here.
        services.AddMelsanoSpa<BusinessService, EntitiesRepository, AppDbContext,
                RoleAuthorizationService, SubscriptionMapper, SubscriptionCache, MailFormatter, ModelConverter, ParentIntegrationHelper, PostAuthenticationMiddleware,
                Entities.Subscription, Entities.Agent, Entities.User, Entities.Application, Entities.SubscriptionAccess, Entities.ApplicationKey,
                Api.Subscriptions.SubscriptionData, Api.Subscriptions.SubscriptionModel, Api.Users.UserData, Api.Users.UserModel,
                Api.Authorization.AuthorizationData, Api.Authorization.RootAuthorizationData, Api.Authorization.SubscriptionAccessModel, Api.Authorization.SubscriptionAccessDetailedModel,
                Api.EventTypes, Api.EntityTypes, Api.ErrorCodes, Api.Roles, Api.RootRoles, Api.Permissions, BlobStorageFolders>(
            Configuration,
            ConfigureMelsanoSpa,
            null,
            null,
            builder =>
            {
                // This call targets the builder the engine hands in. The later
                // AddAppAuthentication call is made on the service collection instead.
                builder.AddAppAuthentication();
            },
            null,
            configureDataStorage,
            configureEmailSender
            )
            .AddInitializer<AppInit>();

        // The empty options lambda keeps the defaults. All built-in providers are added plus one
        // extra named provider factory, and provider settings come from the "SMS" section.
        services.AddSmsSender(options => { })
            .AddAllProviders()
                .AddProviderFactory<AlladexSmsServiceOptions, AlladexSmsServiceProviderFactory>("Alladex")
                .Configure(Configuration.GetSection("SMS"));

        services.AddWhatsappServices()
            .Configure(Configuration.GetSection("WhatsApp"));

        services.AddAppServices();

        services.AddJobs();

        services.AddValidators();

        services.AddAppConfiguration(Configuration);

        services.AddAppAuthentication();

        services.AddAppAuthorization();

        // Registered as an IConfigureOptions singleton, so its changes apply when
        // SwaggerGenOptions are first resolved, not here.
        services.AddSingleton<IConfigureOptions<SwaggerGenOptions>, AppSwaggerConfigurator>();

        services.AddAmplia()
            .Configure(Configuration.GetSection("Amplia"));

        services.AddNtpSync()
            .Configure(Configuration.GetSection("Ntp"));

        services.AddSerproClient()
            .Configure(Configuration.GetSection("Serpro"));

        // An additional configurator for the options of the client registered just above, added
        // after its section binding.
        services.AddSingleton<IConfigureOptions<SerproOptions>, SerproConfigurator>();

        services.AddTelreTo()
            .Configure(Configuration.GetSection("TelreTo"));

        services.AddPdfService()
            .Configure(Configuration.GetSection("PdfService"));

        services.AddAudit()
            .Configure(Configuration.GetSection("Audit"));


        services.AddTrustArbitrator()
            .AddAll()
            .Configure(Configuration.GetSection("TrustArbitrator"));
    }

    public static void ConfigureMelsanoSpa(MelsanoSpaOptions options)
    {
        options.ProductName = "Melsano Amplia Reg";

        options.SpaDevelopmentServerPort = 4255;
    }

    /// <summary>
    /// Two database providers are offered: the site's SQL Server provider, and Postgres with its
    /// own DbContext subclass.
    /// </summary>
    private void configureDataStorage(DataStorageBuilder<AppDbContext> dbBuilder)
    {
        dbBuilder
            .AddProvider<AppSqlServerDatabaseProvider>()
            .AddPostgres<PostgresDbContext>();
    }

    public void Configure(IApplicationBuilder app, ILogger<Startup> logger)
    {
        logger.LogDebug("Configuring app");

        // Configure the HTTP request pipeline.
        app.UseMelsanoSpa();
    }

    private void configureEmailSender(IEmailSenderBuilder emailSenderBuilder)
    {
        emailSenderBuilder.AddMailKit();
    }
}
