/*
 * Handed back to callers so that builder extensions can register container services and provider
 * names through the same object.
 */
using Melsano.Commons.Sms;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.Sms
{
	internal class SmsServicesBuilder : ISmsServicesBuilder
	{
		public IServiceCollection Services { get; }

		public SmsServiceProviderManager ProviderManager { get; }

		public SmsServicesBuilder(IServiceCollection services, SmsServiceProviderManager providerManager)
		{
			Services = services;
			ProviderManager = providerManager;
		}
	}
}
