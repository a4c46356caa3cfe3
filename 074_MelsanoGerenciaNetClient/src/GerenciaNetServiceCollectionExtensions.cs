using System.Security.Cryptography.X509Certificates;
using Melsano.GerenciaNet;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.GerenciaNet.Client;

/// <summary>
/// Extension methods for setting up GerenciaNet services in an <see cref="IServiceCollection" />.
/// </summary>
public static class GerenciaNetServiceCollectionExtensions
{
	private const string ClientName = "gerencianet";

	/// <summary>
	/// Adds GerentiaNet services to the specified <see cref="IServiceCollection" />.
	/// </summary>
	/// <param name="services">The <see cref="IServiceCollection" /> to add GerenciaNet services to.</param>
	/// <returns>An <see cref="IGerenciaNetIntegrationBuilder" /> that can be used to further configure the GerenciaNet services.</returns>
	public static IGerenciaNetIntegrationBuilder AddGerenciaNet(this IServiceCollection services)
	{
		services
			.AddHttpClient(ClientName)
			.ConfigurePrimaryHttpMessageHandler(serviceProvider =>
				{

					var options = serviceProvider.GetRequiredService<IOptions<GerenciaNetOptions>>();

					var message = new HttpClientHandler();
					// Without a certificate the handler is still returned, but CheckEnabled
					// rejects such options before any request is sent.
					if (!string.IsNullOrEmpty(options.Value.CertificateBase64))
					{
						// A missing password is passed as an empty string.
						var certificate = new X509Certificate2(Convert.FromBase64String(options.Value.CertificateBase64), options.Value.CertificatePassword ?? string.Empty);
						message.ClientCertificates.Add(certificate);
					}

					return message;
				});

		// Registered as a singleton so the cached bearer token and its semaphore are shared by all
		// callers.
		services.AddSingleton<IGerenciaNetService, GerenciaNetClient>(
			serviceProvider =>
			{
				var options = serviceProvider.GetRequiredService<IOptions<GerenciaNetOptions>>();
				var httpClient = serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient(ClientName);
				// Options are read through a delegate, so a missing or disabled configuration only
				// throws on first use, not at registration.
				return new GerenciaNetClient(httpClient, () => options.Value);
			});

		return new GerenciaNetIntegrationBuilder(services);
	}
}
