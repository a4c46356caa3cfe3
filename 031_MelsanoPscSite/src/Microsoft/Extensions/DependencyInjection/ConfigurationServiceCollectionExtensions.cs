/*
 * Registers the app's settings in the service container by binding each configuration section to
 * its options type. It also adds reCAPTCHA from the "Recaptcha" section and registers the
 * security-header policy configurator. Five sections are reached through the Get...Section helpers
 * below, so other code can read those sections without repeating the names; the rest are named
 * inline. All of this must run before the service provider is built, because registrations made
 * afterwards are not seen.
 */
using Melsano.Psc.Site.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection;

public static class ConfigurationServiceCollectionExtensions
{
	public static IServiceCollection AddAppConfiguration(this IServiceCollection services, IConfiguration configuration)
	{
		services.Configure<AppGeneralConfig>(configuration.GetGeneralSection());
		services.Configure<SigningCertificateConfig>(configuration.GetSigningCertificateSection());
		services.Configure<TimestampConfig>(configuration.GetTimestampSection());
		// Amplia options read the "Amplia" section, while the Grant ID options on the next line
		// come from "Oidc", not from a section named after the type.
		services.Configure<AmpliaAdditionalOptions>(configuration.GetAmpliaSection());
		services.Configure<GrantIdAdditionalOptions>(configuration.GetGrantIdSection());
		services.Configure<MobileAppConfig>(configuration.GetSection("MobileApp"));
		services.Configure<DocsConfig>(configuration.GetSection("Docs"));
		services.Configure<FirebaseConfig>(configuration.GetSection("Firebase"));
		services.Configure<PinPukCardPdfFormConfig>(configuration.GetSection("PinPukCardPdfForm"));
		services.Configure<LifetimesConfig>(configuration.GetSection("Lifetimes"));
		services.Configure<AccessTokenLifetimeLimits>(configuration.GetSection("AccessTokenLifetimeLimits"));
		services.Configure<IssueConfig>(configuration.GetSection("Issue"));
		services.Configure<MobileDiagnosticsCodeConfig>(configuration.GetSection("MobileDiagCode"));
		services.Configure<JobScheduleConfig>(configuration.GetSection("JobSchedules"));
		services.Configure<PendingSignaturesConfig>(configuration.GetSection("PendingSignatures"));
		services.Configure<CertificateNotificationsConfig>(configuration.GetSection("CertificateNotifications"));
		// Unlike the Configure calls above, reCAPTCHA setup is handed to the library, which
		// receives the section and registers its own services.
		global::AspNetCore.ReCaptcha.ReCaptchaHelper.AddReCaptcha(services, configuration.GetSection("Recaptcha"));

		// Registered as an IConfigureOptions so AppHeaderPolicySetConfigurator fills
		// HeaderPolicySetOptions whenever those options are first built.
		services.AddSingleton<IConfigureOptions<Melsano.Commons.SecurityHeaders.Configuration.HeaderPolicySetOptions>, AppHeaderPolicySetConfigurator>();

		// Returns the same collection so calls can be chained.
		return services;
	}

	public static IConfigurationSection GetGeneralSection(this IConfiguration configuration)
	{
		return configuration.GetSection("General");
	}

	public static IConfigurationSection GetSigningCertificateSection(this IConfiguration configuration)
	{
		return configuration.GetSection("SigningCertificate");
	}

	public static IConfigurationSection GetTimestampSection(this IConfiguration configuration)
	{
		return configuration.GetSection("Timestamp");
	}

	public static IConfigurationSection GetAmpliaSection(this IConfiguration configuration)
	{
		return configuration.GetSection("Amplia");
	}

	public static IConfigurationSection GetGrantIdSection(this IConfiguration configuration)
	{
		// The section name differs from the method name; callers reading Grant ID settings must
		// use "Oidc".
		return configuration.GetSection("Oidc");
	}
}
