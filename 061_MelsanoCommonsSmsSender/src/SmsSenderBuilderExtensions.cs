/*
 * Extension methods on ISmsSenderBuilder that register provider types and bind configuration.
 * AddProviderFactory hands a provider type to SmsSenderProviderManager, and Configure registers
 * option configurators for one configuration section. AddStandardProviders registers the
 * HttpClient factory services and then every gateway provider of the package plus the Simulator.
 * All of them return the builder for chaining.
 */
using System;
using System.Linq;
using Melsano.Commons.SmsSender.Generic;
using Melsano.Commons.SmsSender.Simulator;
using Melsano.Commons.SmsSender.SmsEmpresa;
using Melsano.Commons.SmsSender.SmsToken;
using Melsano.Commons.SmsSender.Tigo;
using Melsano.Commons.SmsSender.TotalVoice;
using Melsano.Commons.SmsSender.Twilio;
using Melsano.Commons.SmsSender.Zenvia;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.SmsSender;

public static class SmsSenderBuilderExtensions
{
    /// <summary>
    /// providerType is the value a service's Type setting must match, without regard to case.
    /// </summary>
    public static ISmsSenderBuilder AddProviderFactory<TProviderOptions, TProviderFactory>(this ISmsSenderBuilder builder, string providerType)
        where TProviderOptions : class, new()
        where TProviderFactory : class, ISmsSenderProviderFactory<TProviderOptions>
    {
        builder.ProviderManager.AddProviderFactory<TProviderOptions, TProviderFactory>(builder.Services, providerType);
        return builder;
    }

    /// <summary>
    /// The root section configures the default service, each child section with a Type a named service.
    /// </summary>
    public static ISmsSenderBuilder Configure(this ISmsSenderBuilder builder, IConfigurationSection configurationSection)
    {
        // Binds each service's general settings from its section: the root section for the default
        // service, a child section for a named one.
        builder.Services.AddSingleton<IConfigureOptions<SmsSenderOptions>>(new SmsSenderConfigurator<SmsSenderOptions>(configurationSection));
        // Records which services exist: the default one if the root has a Type, and every child
        // section that has a Type.
        builder.Services.AddSingleton<IConfigureOptions<SmsSenderServicesOptions>>(new SmsSenderServicesConfigurator(configurationSection));
        // Also binds every provider's options from the same sections, so one section holds both a
        // service's Type and its provider's settings. Calling Configure again with a second
        // section adds configurators that run after the first, so where both sections set a value,
        // the later one wins.
        builder.ProviderManager.Configure(builder.Services, configurationSection);
        return builder;
    }

    /// <summary>
    /// The gateway providers of this package, and the Simulator.
    /// </summary>
    public static ISmsSenderBuilder AddStandardProviders(this ISmsSenderBuilder builder)
    {
        // Registers the HttpClient factory services before the providers are added.
        builder.Services.AddHttpClient();
        return builder
            .AddProviderFactory<TwilioOptions, TwilioProviderFactory>(TwilioProvider.ProviderType)
            .AddProviderFactory<ZenviaOptions, ZenviaProviderFactory>(ZenviaProvider.ProviderType)
            .AddProviderFactory<TotalVoiceOptions, TotalVoiceProviderFactory>(TotalVoiceProvider.ProviderType)
            .AddProviderFactory<TigoOptions, TigoProviderFactory>(TigoProvider.ProviderType)
            .AddProviderFactory<SmsEmpresaOptions, SmsEmpresaProviderFactory>(SmsEmpresaProvider.ProviderType)
            .AddProviderFactory<GenericOptions, GenericProviderFactory>(GenericProvider.ProviderType)
            .AddProviderFactory<SmsTokenOptions, SmsTokenProviderFactory>(SmsTokenProvider.ProviderType)
            .AddProviderFactory<SimulatorOptions, SimulatorProviderFactory>(SimulatorProvider.ProviderType);
    }
}
