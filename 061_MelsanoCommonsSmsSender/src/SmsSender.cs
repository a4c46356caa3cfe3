/*
 * SmsSender wraps one provider under a service name and checks every message before handing it on.
 * SmsSenderFactory builds these senders from named SmsSenderOptions, choosing the provider type
 * from the options' Type through SmsSenderProviderManager. SmsSenderBuilder only carries the
 * service collection and the provider manager that the builder extensions register into.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.SmsSender;

internal class SmsSender : ISmsSender
{
    private readonly ISmsSenderProvider provider;

    public SmsSender(string name, ISmsSenderProvider provider)
    {
        Name = name;
        this.provider = provider;
    }

    public string Name { get; }
    public bool CanSendMessages => provider.CanSendMessages;
    public bool CanSendTokens => provider.CanSendTokens;

    /// <summary>
    /// Blank numbers are refused here before the provider is asked, so providers never see them.
    /// </summary>
    public bool CanSendTo(string number) => !string.IsNullOrWhiteSpace(number) && provider.CanSendTo(number);

    public Task<SmsSendResult> SendMessageAsync(SmsMessage message, CancellationToken cancellationToken = default)
    {
        // A null message reaches checkMessage as a null number and raises an ArgumentException
        // rather than a NullReferenceException.
        checkMessage(message?.To, provider.CanSendMessages, "messages");
        return provider.SendMessageAsync(message, cancellationToken);
    }

    public Task<SmsSendResult> SendTokenAsync(SmsTokenMessage message, CancellationToken cancellationToken = default)
    {
        checkMessage(message?.To, provider.CanSendTokens, "tokens");
        return provider.SendTokenAsync(message, cancellationToken);
    }

    /// <summary>
    /// The order sets which error a caller sees: a missing number first, then a missing capability,
    /// then an unsupported number.
    /// </summary>
    private void checkMessage(string to, bool canSend, string what)
    {
        if (string.IsNullOrWhiteSpace(to))
            throw new ArgumentException("The message has no destination number");
        if (!canSend)
            throw new NotSupportedException($"The SMS sender '{Name}' ({provider.Type}) cannot send {what}");
        if (!provider.CanSendTo(to))
            throw new NotSupportedException($"The SMS sender '{Name}' ({provider.Type}) cannot send to {to}");
    }

    /// <summary>
    /// Disposing the sender disposes its provider, so whoever creates a sender owns both.
    /// </summary>
    public void Dispose() => provider.Dispose();
}

internal class SmsSenderFactory : ISmsSenderFactory
{
    private readonly IServiceProvider serviceProvider;
    private readonly SmsSenderProviderManager providerManager;
    private readonly IOptionsMonitor<SmsSenderOptions> options;
    private readonly IOptions<SmsSenderServicesOptions> servicesOptions;

    public SmsSenderFactory(IServiceProvider serviceProvider, SmsSenderProviderManager providerManager,
        IOptionsMonitor<SmsSenderOptions> options, IOptions<SmsSenderServicesOptions> servicesOptions)
    {
        this.serviceProvider = serviceProvider;
        this.providerManager = providerManager;
        this.options = options;
        this.servicesOptions = servicesOptions;
    }

    public ISmsSender CreateSender() => CreateSender(Options.DefaultName);

    public ISmsSender CreateSender(string name)
    {
        // IOptionsMonitor builds and caches options per name. A name with no configuration yields
        // options with an empty Type, which throws below.
        var senderOptions = options.Get(name);
        if (string.IsNullOrEmpty(senderOptions.Type))
            throw new InvalidOperationException($"No provider type configured for SMS sender '{name}'");
        // GetProviderDescriptor throws for a Type that no factory was registered under.
        return new SmsSender(name, providerManager.GetProviderDescriptor(senderOptions.Type).CreateProvider(serviceProvider, name));
    }

    /// <summary>
    /// The enabled services by priority (the default one first among equals).
    /// </summary>
    public List<ISmsSender> CreateAllSenders()
    {
        // The default service comes first, followed by the named services in the order the
        // configuration listed them.
        var names = new List<string>();
        if (servicesOptions.Value.HasDefaultNamedService)
            names.Add(Options.DefaultName);
        names.AddRange(servicesOptions.Value.NamedServices);
        // OrderBy is stable, so equal priorities keep that order. With the default at priority 1
        // and "backup" at 0, backup comes first; at equal priority, the default comes first.
        // Disabled services are dropped before any sender is created.
        return names.Where(n => options.Get(n).Enabled).OrderBy(n => options.Get(n).Priority).Select(CreateSender).ToList();
    }
}

internal class SmsSenderBuilder : ISmsSenderBuilder
{
    public SmsSenderBuilder(IServiceCollection services, SmsSenderProviderManager providerManager)
    {
        Services = services;
        ProviderManager = providerManager;
    }

    public IServiceCollection Services { get; }
    public SmsSenderProviderManager ProviderManager { get; }
}
