/*
 * Pairs a DI IServiceCollection with a SmsServiceProviderManager for SMS service setup.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.Sms
{
    public interface ISmsServicesBuilder
    {
        IServiceCollection Services { get; }

        SmsServiceProviderManager ProviderManager { get; }
    }
}
