using System;
using System.Linq;
using Melsano.Commons.SmsSender;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection;

public static class SmsSenderServiceCollectionExtensions
{
    /// <summary>
    /// Registers the SMS services: ISmsSenderFactory, and ISmsSender for the default service (scoped).
    /// Providers are added on the returned builder, settings with Configure.
    /// </summary>
    public static ISmsSenderBuilder AddSmsSender(this IServiceCollection services, Action<SmsSenderServicesOptions> setupAction = null)
    {
        if (setupAction != null)
            services.Configure(setupAction);
        var providerManager = (SmsSenderProviderManager)services.LastOrDefault(d => d.ServiceType == typeof(SmsSenderProviderManager))?.ImplementationInstance
            ?? new SmsSenderProviderManager();
        services.TryAddSingleton(providerManager);
        services.TryAddTransient<ISmsSenderFactory, SmsSenderFactory>();
        services.TryAddScoped<ISmsSender>(sp => sp.GetRequiredService<ISmsSenderFactory>().CreateSender());
        return new SmsSenderBuilder(services, providerManager);
    }
}
