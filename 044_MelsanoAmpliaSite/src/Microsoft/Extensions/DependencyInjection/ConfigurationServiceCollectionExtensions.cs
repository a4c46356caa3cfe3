/*
 * Registers the application's options. Most types are bound directly to a named configuration
 * section, while themes and bindings are filled in code. The rest get IConfigureOptions
 * implementations registered as singletons.
 */
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Services;
using Melsano.Amplia.Site.Services.CertificateIssuing.CaldaVio;
using Melsano.Commons.SecurityHeaders.Configuration;
using Melsano.Spa.Engine.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Melsano.Amplia.Site.Utils;

namespace Microsoft.Extensions.DependencyInjection;

public static class ConfigurationServiceCollectionExtensions
{
    public const string GeneralSection = "General";
    public const string HealthCheckSection = "HealthCheck";
    public const string PhoneNumberSection = "PhoneNumber";

    public static IServiceCollection AddAppConfiguration(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<AppGeneralConfig>(configuration.GetSection(GeneralSection));
        services.Configure<AmpliaConfig>(configuration.GetSection("Amplia"));
        services.Configure<MobileAppConfig>(configuration.GetSection("MobileApp"));
        services.Configure<RepeatablePasswordKeyDerivatorOptions>(configuration.GetSection("PinKeyDerivation"));
        services.Configure<CertificateManagementConfig>(configuration.GetSection("CertificateManagement"));
        services.Configure<JobScheduleConfig>(configuration.GetSection("JobSchedules"));
        services.Configure<CaldaVioOptions>(configuration.GetSection("CaldaVio"));
        services.Configure<AppHealthCheckConfig>(configuration.GetSection(HealthCheckSection));
        services.Configure<PhoneNumberConfig>(configuration.GetSection(PhoneNumberSection));

        // The delegate appends one fixed theme to the Themes list rather than replacing it, so any
        // themes already there are kept.
        services.Configure<ThemesConfig>(themeConfig =>
        {
            themeConfig.Themes.AddRange(new List<Theme>
            {
                new Theme("lorlavo", "009bb3", "c3d336")
            });
        });

        services.Configure<BindingsConfig>(options =>
        {
            options.CdnSupported = true;
        });

        // OidcConfigurator and AppHeaderPolicySetConfigurator are created by the container, while
        // the other two configurators are built here with the configuration sections they read.
        services.AddSingleton<IConfigureOptions<OidcConfig>, OidcConfigurator>();
        services.AddSingleton<IConfigureOptions<AppSmsSenderOptions>>(new AppSmsSenderConfigurator(configuration.GetSection("SMS")));
        services.AddSingleton<IConfigureOptions<HeaderPolicySetOptions>, AppHeaderPolicySetConfigurator>();
        // Both the plural CACertificateTemplates section and the singular CACertificateTemplate
        // section are handed over, and the configurator decides how they combine.
        services.AddSingleton<IConfigureOptions<CACertificateTemplateOptions>>(new CACertificateTemplateConfigurator(configuration.GetSection("CACertificateTemplates"), configuration.GetSection("CACertificateTemplate")));

        // Returns the same collection so registrations can be chained.
        return services;
    }
}
