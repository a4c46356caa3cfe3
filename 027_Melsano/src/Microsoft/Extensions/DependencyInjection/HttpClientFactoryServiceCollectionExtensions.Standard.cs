/*
 * Registers the PDF service client with dependency injection: AddPdfService optionally applies
 * setup code to PdfServiceOptions, registers NetCorePdfServiceHttpClient as a typed HttpClient so
 * the factory supplies its HttpClient, and maps IPdfServiceClient to it. The returned builder lets
 * callers chain Configure to bind options from a configuration section.
 */
using System;
using System.Net.Http;
using Melsano.PdfService.Client;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection
{
	public static class PdfServiceServiceCollectionExtensions
	{
		public static IPdfServiceIntegrationBuilder AddPdfService(
			this IServiceCollection services,
			Action<PdfServiceOptions> setupAction = null)
		{
			// With no setup action, options come only from other registrations such as Configure.
			if(setupAction != null)
				services.Configure(setupAction);

			services.AddHttpClient<NetCorePdfServiceHttpClient>();

			// Each IPdfServiceClient resolution returns a new typed client instance.
			services.AddTransient<IPdfServiceClient>(svcs => svcs.GetRequiredService<NetCorePdfServiceHttpClient>());

			return new PdfServiceIntegrationBuilder(services);
		}
	}

	class PdfServiceIntegrationBuilder : IPdfServiceIntegrationBuilder
	{
		public IServiceCollection Services { get; }

		public PdfServiceIntegrationBuilder(IServiceCollection services)
		{
			Services = services;
		}
	}

	public static class PdfServiceIntegrationBuilderExtensions
	{
		public static IPdfServiceIntegrationBuilder Configure(
			this IPdfServiceIntegrationBuilder builder,
			IConfigurationSection configuration)
		{
			builder.Services.Configure<PdfServiceOptions>(configuration);

			return builder;
		}
	}

	/// <summary>
	/// Concrete typed-client type for the HttpClient factory; it adds nothing to PdfServiceClient.
	/// </summary>
	class NetCorePdfServiceHttpClient : PdfServiceClient
	{
		public NetCorePdfServiceHttpClient(
			HttpClient httpClient,
			IOptions<PdfServiceOptions> options)
			: base(httpClient, options)
		{ }
	}
}
