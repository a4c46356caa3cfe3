/*
 * Registers the site's services with dependency injection. Most are scoped to a request;
 * ExceptionBuilder, LinksProvider, CaptchaValidator and ConfigurationService are singletons, so
 * they must not take scoped dependencies. It ends by adding the flavour-specific services.
 */
using Melsano.Psc.Site.Business;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Services.Flavours;
using Melsano.Psc.Site.Services.TicketProviders;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Psc.Site.Services;

public static class ServicesStartup
{
	public static IServiceCollection AddAppServices(this IServiceCollection services)
	{
		// RequestContext is scoped, so every service in the same request shares one instance.
		services.AddScoped<RequestContext>();
		services.AddScoped<BlobStorage>();
		services.AddSingleton<ExceptionBuilder>();
		services.AddSingleton<LinksProvider>();
		services.AddSingleton<CaptchaValidator>();
		services.AddSingleton<ConfigurationService>();

		// Session services are grouped here, followed below by the repositories and then the
		// business services.
		services.AddScoped<AccountRecoverySessionService>();
		services.AddScoped<CertificateIssueSessionService>();
		services.AddScoped<SmsAuthenticationSessionService>();
		services.AddScoped<CertificateUsageSessionService>();
		services.AddScoped<CertificateAuthorizationSessionService>();

		services.AddScoped<PscApplicationRepository>();
		services.AddScoped<PscAuthorizationRepository>();
		services.AddScoped<PscTokenRepository>();
		services.AddScoped<UserRepository>();
		services.AddScoped<CertificateRepository>();
		services.AddScoped<DeviceRepository>();
		services.AddScoped<NotificationRepository>();
		services.AddScoped<CertificateNotificationRepository>();
		services.AddScoped<PendingSignatureRepository>();

		services.AddScoped<NotificationService>();
		services.AddScoped<PdfService>();
		services.AddScoped<UserService>();
		services.AddScoped<OAuthService>();
		services.AddScoped<AuthenticationService>();
		services.AddScoped<AuthorizationService>();
		services.AddScoped<IssueService>();
		services.AddScoped<CertificateService>();
		services.AddScoped<SignatureService>();
		services.AddScoped<JwsService>();
		services.AddScoped<DeviceService>();
		services.AddScoped<AppTimestampRequester>();
		services.AddScoped<HumanUserValidator>();
		// SecretService is scoped, so calling its seed initializer at startup requires creating a
		// scope first.
		services.AddScoped<SecretService>();
		services.AddScoped<ValidatorService>();
		services.AddScoped<PscApplicationService>();
		services.AddScoped<CertificateNotificationService>();
		services.AddScoped<PendingSignatureService>();

		// Consumers must depend on IApiSender; ApiSender itself is not registered under its own
		// type.
		services.AddScoped<IApiSender, ApiSender>();

		services.AddScoped<CloudMessagingService>();

		// Ticket Providers
		services.AddScoped<PinPukCardTicketProvider>();
		// Both ticket providers are scoped, and each creates its own data protector on first use.
		services.AddScoped<PendingSignatureDocumentTicketProvider>();

		// Registers AppCheckService as a typed HTTP client, so it receives an HttpClient from the
		// client factory.
		services.AddHttpClient<AppCheckService>();

		// Added last, after the common services.
		services.AddFlavourServices();

		return services;
	}
}
