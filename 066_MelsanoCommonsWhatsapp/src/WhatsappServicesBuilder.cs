/*
 * Carries the service collection and the shared provider manager, so the builder extension methods
 * can register providers into both from one object.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Melsano.Commons.Whatsapp.Providers;

namespace Melsano.Commons.Whatsapp;

internal class WhatsappServicesBuilder : IWhatsappServicesBuilder
{
	public IServiceCollection Services { get; }
	public WhatsappServiceProviderManager ProviderManager { get; }

	public WhatsappServicesBuilder(IServiceCollection services, WhatsappServiceProviderManager providerManager)
	{
		Services = services;
		ProviderManager = providerManager;
	}
}
