/*
 * Keeps the registered SMS provider types and the configuration sections, and joins them so that
 * each pair of provider type and section gets one options configurator in the service collection,
 * whichever was added first. SmsSenderFactory later looks a type up through GetProviderDescriptor
 * and calls its CreateProvider, which resolves the provider's factory and the options for the
 * service name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.SmsSender;

/// <summary>
/// Registry of provider types by name (case-insensitive). Sections passed to Configure are kept, so
/// registration and configuration may come in either order.
/// </summary>
public class SmsSenderProviderManager
{
    /// <summary>
    /// Keyed by provider type name, without regard to case: "twilio" finds a type registered as
    /// "Twilio".
    /// </summary>
    private readonly Dictionary<string, SmsSenderProviderDescriptor> providers = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Every section ever passed to Configure, kept so it can be applied to provider types
    /// registered later.
    /// </summary>
    private readonly List<IConfigurationSection> configSections = new();

    public void AddProviderFactory<TProviderOptions, TProviderFactory>(IServiceCollection services, string providerTypeName)
        where TProviderOptions : class, new()
        where TProviderFactory : class, ISmsSenderProviderFactory<TProviderOptions>
    {
        // The delegates capture the generic types, so the manager can later configure and create
        // providers knowing only the type name.
        var desc = new SmsSenderProviderDescriptor
        {
            Configure = (svcs, configSection) =>
                svcs.AddSingleton<IConfigureOptions<TProviderOptions>>(new SmsSenderConfigurator<TProviderOptions>(configSection)),
            CreateProvider = (serviceProvider, name) =>
                serviceProvider.GetRequiredService<TProviderFactory>().CreateProvider(name, serviceProvider.GetRequiredService<IOptionsMonitor<TProviderOptions>>().Get(name)),
        };
        // Registering the same name again replaces the descriptor, so the last registration is the
        // one used.
        providers[providerTypeName] = desc;
        services.AddTransient<TProviderFactory>();
        // Gives a type registered after Configure the sections it missed.
        foreach (var configSection in configSections)
        {
            desc.Configure(services, configSection);
        }
    }

    public void Configure(IServiceCollection services, IConfigurationSection configSection)
    {
        configSections.Add(configSection);
        // Applies the new section to the types already registered.
        foreach (var provider in providers.Values)
        {
            provider.Configure(services, configSection);
        }
    }

    internal SmsSenderProviderDescriptor GetProviderDescriptor(string providerTypeName)
    {
        if (!providers.TryGetValue(providerTypeName, out var desc))
        {
            // The message lists every registered name, showing which values the Type setting may
            // take.
            throw new InvalidOperationException($"Unable to resolve SMS sender provider of type '{providerTypeName}' (registered providers: {string.Join(", ", providers.Select(p => p.Key))})");
        }
        return desc;
    }
}

internal class SmsSenderProviderDescriptor
{
    /// <summary>
    /// Configure adds the options configurator for one section; CreateProvider builds a provider
    /// for a service name.
    /// </summary>
    public Action<IServiceCollection, IConfigurationSection> Configure { get; set; }
    public Func<IServiceProvider, string, ISmsSenderProvider> CreateProvider { get; set; }
}

/// <summary>
/// Binds options of the default service from the root section, and of a named service from the child section
/// of that name.
/// </summary>
internal class SmsSenderConfigurator<TOptions> : IConfigureNamedOptions<TOptions> where TOptions : class
{
    private readonly IConfigurationSection rootConfigSection;

    /// <summary>
    /// The section for the whole SMS configuration, whose child sections are the named services.
    /// </summary>
    public SmsSenderConfigurator(IConfigurationSection configSection) => rootConfigSection = configSection;

    /// <summary>
    /// The unnamed overload stands for the default service.
    /// </summary>
    public void Configure(TOptions options) => Configure(Options.DefaultName, options);

    public void Configure(string name, TOptions options)
        => (name == Options.DefaultName ? rootConfigSection : rootConfigSection.GetSection(name)).Bind(options);
}

internal class SmsSenderServicesConfigurator : IConfigureOptions<SmsSenderServicesOptions>
{
    private readonly IConfigurationSection configSection;

    public SmsSenderServicesConfigurator(IConfigurationSection configSection) => this.configSection = configSection;

    public void Configure(SmsSenderServicesOptions options)
    {
        // The flags are OR-ed, so when there are several sections, a true from any of them stays
        // true.
        options.HasDefaultNamedService |= !string.IsNullOrEmpty(configSection["Type"]);
        options.EnableSensitiveDataLogging |= configSection.GetValue<bool>("EnableSensitiveDataLogging");
        foreach (var child in configSection.GetChildren())
        {
            // Only child sections with a Type count as services; each name is listed once, in
            // first-seen order.
            if (!string.IsNullOrEmpty(child["Type"]) && !options.NamedServices.Contains(child.Key))
            {
                options.NamedServices.Add(child.Key);
            }
        }
    }
}
