/*
 * Registers the site's options and configurators in the service collection. It binds named
 * configuration sections to option classes, routes all HttpClient factory clients through a proxy,
 * and adds IConfigureOptions implementations that fill framework and site options when those
 * options are first resolved. It also sets a CORS policy, a global MVC exception filter and extra
 * upload MIME rules. Most work is deferred until the container resolves the options. Configuration
 * actions for the same options type run in registration order.
 */
using Hangfire;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Classes.FaceTec;
using Melsano.TelreTo.Site.Configuration;
using Melsano.Commons.SecurityHeaders.Configuration;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;
using Swashbuckle.AspNetCore.SwaggerGen;
using Melsano.FaceTec.Client;
using HttpLoggingConfig = Melsano.TelreTo.Site.Configuration.HttpLoggingConfig;
using LoggingOptions = Melsano.TelreTo.Site.Configuration.LoggingOptions;
using LoggingOptionsConfigurator = Melsano.TelreTo.Site.Configuration.LoggingOptionsConfigurator;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// A set of extensions methods for dependency injection related to TelreTo Site configuration.
/// </summary>
public static class ConfigurationServiceCollectionExtensions
{
    /// <summary>
    /// Enables the services for the TelreTo Site configuration.
    /// </summary>
    public static IServiceCollection AddAppConfiguration(this IServiceCollection services, IConfiguration configuration)
    {
        // Each Configure binds a section by name; a missing section leaves the options at their
        // defaults rather than failing.
        services.Configure<AppGeneralConfig>(configuration.GetGeneralSection());
        services.Configure<JobScheduleConfig>(configuration.GetSection("JobSchedules"));
        services.Configure<PdfConfig>(configuration.GetSection("Pdf"));
        services.Configure<ProxyConfig>(configuration.GetSection("Proxy"));
        services.Configure<HttpLoggingConfig>(configuration.GetSection("HttpLogging"));
        services.Configure<BioConfig>(configuration.GetSection("Bio"));
        services.Configure<FortFaceConfig>(configuration.GetSection("FortFace"));
        services.Configure<InvoicingConfig>(configuration.GetSection("Invoicing"));
        services.Configure<FaceTecAbisConfig>(configuration.GetSection("FaceTecAbis"));
        services.Configure<FaceTecOptions>(configuration.GetSection("FaceTec"));

        // ConfigureAll applies to every named HttpClient, including the default one. Each client's
        // primary handler becomes a fresh HttpClientHandler whose proxy is built from the bound
        // ProxyConfig when the handler is built.
        services.ConfigureAll<HttpClientFactoryOptions>(options => options.HttpMessageHandlerBuilderActions.Add(builder =>
        {
            builder.PrimaryHandler = new HttpClientHandler
            {
                Proxy = Util.GetWebProxy(builder.Services.GetRequiredService<IOptions<ProxyConfig>>().Value)
            };
        }));

        // Server configurators
        services.AddSingleton<IConfigureOptions<IISServerOptions>, IISServerConfigurator>();
        services.AddSingleton<IConfigureOptions<KestrelServerOptions>, KestrelServerConfigurator>();

        // MVC configurators
        services.AddSingleton<IConfigureOptions<MvcOptions>, AppMvcConfigurator>();
        // These configurators are registered as singletons, so their dependencies are resolved
        // from the root provider.
        services.AddSingleton<IConfigureOptions<MvcNewtonsoftJsonOptions>, AppMvcNewtonsoftJsonConfigurator>();
        services.AddSingleton<IConfigureOptions<FormOptions>, AspNetFormsConfigurator>();
        services.AddSingleton<IConfigureOptions<SwaggerGenOptions>, AppSwaggerConfigurator>();
        services.AddSingleton<IConfigureOptions<BackgroundJobServerOptions>, BackgroundJobServerConfigurator>();
        services.AddSingleton<IConfigureOptions<RequestLocalizationOptions>, RequestLocalizationConfigurator>();
        services.AddSingleton<IConfigureOptions<ThemesConfig>, AppThemesConfigurator>();
        services.AddSingleton<IConfigureOptions<MelsanoSpaRequestPipelineOptions>, SpaRequestPipelineConfigurator>();
        services.AddSingleton<IConfigureOptions<HeaderPolicySetOptions>, AppHeaderPolicySetConfigurator>();
        services.AddSingleton<IConfigureOptions<OidcConfig>, OidcConfigurator>();
        services.AddSingleton<IConfigureOptions<LoggingOptions>, LoggingOptionsConfigurator>();
        // QueryConfigurator is constructed here with the Queries section. QueryableExtensions
        // reads the resulting options unnamed and also as named options keyed by entity type name;
        // for example, a query over an entity class Order looks up Get("Order") before falling
        // back to the unnamed value.
        services.AddSingleton<IConfigureOptions<QueryConfig>>(new QueryConfigurator(configuration.GetSection("Queries")));
        services.AddSingleton<IConfigureOptions<TransactionLimitingOptions>, TransactionLimitingConfigurator>();

        // Exposes the configured BackgroundJobServerOptions value directly as a singleton, taken
        // once from IOptions on first resolution.
        services.AddSingleton(a => a.GetRequiredService<IOptions<BackgroundJobServerOptions>>().Value);

        // Enable CORS
        services.Configure<CorsOptions>(corsOptions =>
        {
            // This policy applies only to endpoints or middleware that select it by the name
            // AllowAll.
            corsOptions.AddPolicy("AllowAll", policy =>
            {
                policy.AllowAnyOrigin()
                    .AllowAnyHeader()
                    .AllowAnyMethod();
            });
        });

        // Adds the exception filter to every MVC action with order 100, so it runs after filters
        // with lower order values.
        services.Configure<MvcOptions>(mvcOptions => mvcOptions.Filters.Add<AppHandleExceptionFilter>(100));

        services.Configure<UploadConfig>(uploadConfig =>
        {
            // Both settings are single comma-separated strings. Each mapping entry has the form
            // extension=MIME type, and an extension may repeat to accept several types; for
            // example, cer is listed with four.
            uploadConfig.AdditionalAllowedMimeTypes = string.Join(",", "application/x-x509-ca-cert", "application/x-x509-cert", "application/pkix-cert");
            uploadConfig.AdditionalExtensionMimeTypeMappings = string.Join(",",
                "cer=application/x-x509-ca-cert",
                "cer=application/x-x509-cert",
                "cer=application/pkix-cert",
                "cer=application/octet-stream",
                "crt=application/x-x509-ca-cert",
                "crt=application/x-x509-cert",
                "crt=application/pkix-cert",
                "crt=application/octet-stream",
                "pem=text/plain",
                "pem=application/octet-stream"
            );
        });

        // Returns the same collection so registration calls can be chained.
        return services;
    }

    /// <summary>
    /// Gets the general configuration section.
    /// </summary>
    public static IConfigurationSection GetGeneralSection(this IConfiguration configuration)
        => configuration.GetSection("General");
}
