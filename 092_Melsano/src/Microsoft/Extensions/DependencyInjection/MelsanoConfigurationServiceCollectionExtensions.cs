/*
 * Binds named configuration sections to option types, registers configurators for several options,
 * and supplies a fixed theme list with a default through a delegate. AddSpaLocatization sets up
 * localization separately. It reads the General section eagerly, at registration time, to pick the
 * default request culture, and limits requests to three cultures.
 */
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using System.Globalization;

namespace Microsoft.Extensions.DependencyInjection;

public static class MelsanoConfigurationServiceCollectionExtensions
{
    public static IServiceCollection AddConfiguration(this IServiceCollection services, IConfiguration configuration)
    {
        // Each Configure call only records the binding. The section is read when the options
        // instance is first built, and a missing section leaves that type's own defaults.
        services.Configure<GeneralConfig>(configuration.GetSection("General"));
        services.Configure<PkiSuiteConfig>(configuration.GetSection("PkiSuite"));
        services.Configure<BindingsConfig>(configuration.GetSection("Bindings"));
        services.Configure<EmailConfig>(configuration.GetSection("Email"));
        services.Configure<OidcConfig>(configuration.GetSection("Oidc"));
        services.Configure<TelreToConfig>(configuration.GetSection("TelreTo"));
        services.Configure<ParentConfig>(configuration.GetSection("ParentIntegration"));
        services.Configure<LabelsConfig>(configuration.GetSection("Labels"));
        services.Configure<GoogleAnalyticsConfig>(configuration.GetSection("GoogleAnalytics"));
        services.Configure<EngineJobScheduleConfig>(configuration.GetSection("JobSchedules"));
        services.Configure<HealthCheckConfig>(configuration.GetSection("HealthCheck"));
        services.Configure<HttpLoggingConfig>(configuration.GetSection("HttpLogging"));
        services.Configure<FaroConfig>(configuration.GetSection("Faro"));
        services.Configure<TelemetryConfig>(configuration.GetSection("Telemetry"));
        // TryAdd skips this registration if any IConfigureOptions<CaptchaOptions> is already
        // registered, so a host that registers its own configurator first replaces this one.
        services.TryAddSingleton<IConfigureOptions<CaptchaOptions>, CaptchaConfigurator>();
        // This delegate runs whenever a ThemesConfig instance is built. AddRange appends, so
        // themes added by Configure<ThemesConfig> delegates registered earlier come before these.
        services.Configure<ThemesConfig>(themeConfig =>
        {
            themeConfig.Themes.AddRange(
                [
                    new Theme("dgy", "363c3f", "f9b215"),
                    new Theme("clg", "009bb3", "c3d336"),
                    new Theme("alg", "0093c0", "bbd531"),
                    new Theme("osg", "354041", "c1a834"),
                    new Theme("gdc", "2e8b57", "c38641"),
                    new Theme("eva", "db454b", "515168"),
                    new Theme("idg", "314e76", "63b139"),
                    new Theme("dir", "303c48", "c52125"),
                    new Theme("tbg", "316486", "ffcb05"),
                    new Theme("qbm", "426482", "3ab985"),
                    new Theme("cam", "36444F", "05D2AF"),
                    new Theme("dcg", "005381", "8fbb19"),
                    new Theme("acr", "3b7365", "b01819"),
                    new Theme("clc", "2e4a9e", "c2a312"),
                    new Theme("apb", "7B194D", "00ADBB"),
                    new Theme("mse", "1f8296", "23ce6b"),
                    new Theme("obg", "101741", "18a998"),
                    new Theme("cgo", "145031", "fc6836"),
                    new Theme("vgy", "169D95", "ffc900"),
                    new Theme("pps", "5f161e", "ffa854"),
                    new Theme("cof", "565656", "ff8600"),
                    new Theme("cpg", "1c8a51", "00adef"),
                    new Theme("sgy", "1c8a51", "ffe900"),
                    new Theme("frv", "120e38", "f90355"),
                    new Theme("hid", "1b3c5e", "cc8828"),
                ]);
            // Default is assigned, not appended, so it overwrites any Default set by an earlier
            // delegate. Its key is empty, so it is not one of the keyed entries in Themes.
            themeConfig.Default = new Theme(string.Empty, "203458", "e94e24");
        });

        // Unlike the captcha configurator, these are added unconditionally, so they run alongside
        // any other configurators registered for the same options.
        services.AddSingleton<IConfigureOptions<ForwardedHeadersOptions>, ForwardedHeadersConfigurator>();
        services.AddSingleton<IConfigureOptions<MelsanoSpaRequestPipelineOptions>, EngineSpaRequestPipelineConfigurator>();

        return services;
    }
    public static IServiceCollection AddSpaLocatization(this IServiceCollection services, IConfiguration configuration)
    {
        // The section is read once, here, rather than through options, so the default culture is
        // fixed at registration. If the section is absent, the defaults of a new GeneralConfig
        // apply.
        var general = configuration.GetSection("General").Get<GeneralConfig>() ?? new();
        services.AddLocalization(options =>
        {
            // Resource files for IStringLocalizer are looked up under this folder.
            options.ResourcesPath = "Resources";
        });
        services.Configure<RequestLocalizationOptions>(requestLocalizationOptions =>
        {
            // A request may select only these three cultures, and the same list applies to both
            // formatting and UI strings.
            var supportedCultures = new[]
            {
                new CultureInfo("en"),
                new CultureInfo("pt"),
                new CultureInfo("es")
            };
            requestLocalizationOptions.DefaultRequestCulture = new RequestCulture(general.DefaultCulture);
            requestLocalizationOptions.SupportedCultures = supportedCultures;
            requestLocalizationOptions.SupportedUICultures = supportedCultures;
            // This list replaces the framework's default providers, so a culture cookie is never
            // consulted. The query string is tried before the Accept-Language header, so a query
            // value wins when both are present.
            requestLocalizationOptions.RequestCultureProviders = new List<IRequestCultureProvider>
            {
                new QueryStringRequestCultureProvider(),
                new AcceptLanguageHeaderRequestCultureProvider(),
            };
        });
        return services;
    }
}
