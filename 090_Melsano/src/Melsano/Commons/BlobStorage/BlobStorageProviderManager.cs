/*
 * Central registry that turns a provider type string into a provider instance. AddProviderFactory
 * records, per type, a creator that resolves the factory and its named options from the container.
 * It also records a binder that registers the options configuration. Configure supplies the
 * configuration section and runs every binder recorded so far. Factories added later bind
 * immediately, so the two can be called in either order. CreateProvider looks up the creator by
 * type, case-insensitively, and fails clearly on an empty or unknown type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Knows the provider factories by provider type, and creates the provider of a named service from that
    /// service's options. Provider options are bound from the same section as <see cref="BlobStorageOptions"/>.
    /// </summary>
    public class BlobStorageProviderManager
    {
        /// <summary>
        /// Case-insensitive, so a type written as "Azure" or "azure" finds the same creator. Adding
        /// a type again replaces its creator.
        /// </summary>
        private readonly Dictionary<string, Func<IServiceProvider, string, IBlobStorageProvider>> creators =
            new Dictionary<string, Func<IServiceProvider, string, IBlobStorageProvider>>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Remembered so that a Configure call made after registration can still bind every
        /// provider's options.
        /// </summary>
        private readonly List<Action<IServiceCollection, IConfigurationSection>> optionsBinders = new List<Action<IServiceCollection, IConfigurationSection>>();
        /// <summary>
        /// Null until Configure runs, and that null decides whether a new binder is applied at
        /// once.
        /// </summary>
        private IConfigurationSection configSection;

        public void AddProviderFactory<TProviderOptions, TProviderFactory>(IServiceCollection services, string providerType)
            where TProviderOptions : class, new()
            where TProviderFactory : class, IBlobStorageProviderFactory<TProviderOptions>
        {
            // TryAdd keeps the first registration of the factory class.
            services.TryAddSingleton<TProviderFactory>();
            this.creators[providerType] = (sp, name) =>
                sp.GetRequiredService<TProviderFactory>().CreateProvider(name, sp.GetRequiredService<IOptionsMonitor<TProviderOptions>>().Get(name));
            Action<IServiceCollection, IConfigurationSection> binder = (svcs, section) =>
                svcs.AddSingleton<IConfigureOptions<TProviderOptions>>(new ProviderOptionsConfigurator<TProviderOptions>(section));
            this.optionsBinders.Add(binder);
            // Handles registration after Configure, which otherwise would never bind this
            // provider's options.
            if (this.configSection != null)
                binder(services, this.configSection);
        }

        public void Configure(IServiceCollection services, IConfigurationSection configSection)
        {
            this.configSection = configSection;
            foreach (var binder in this.optionsBinders)
                binder(services, configSection);
        }

        public IBlobStorageProvider CreateProvider(IServiceProvider services, string name, string providerType)
        {
            // Empty and null types share one error that names the service.
            if (string.IsNullOrEmpty(providerType))
                throw new InvalidOperationException($"No provider type configured for BlobStorage service '{name}'");
            if (!this.creators.TryGetValue(providerType, out var creator))
                throw new InvalidOperationException($"Unknown BlobStorage provider type '{providerType}' (service '{name}')");
            return creator(services, name);
        }

        /// <summary>
        /// Binds provider options like <see cref="BlobStorageConfigurator"/> binds <see cref="BlobStorageOptions"/>:
        /// the root section for the default name, the child section of that name otherwise.
        /// </summary>
        class ProviderOptionsConfigurator<TProviderOptions> : IConfigureNamedOptions<TProviderOptions> where TProviderOptions : class
        {
            private readonly IConfigurationSection rootConfigSection;

            public ProviderOptionsConfigurator(IConfigurationSection configSection) => this.rootConfigSection = configSection;

            public void Configure(TProviderOptions options) => this.Configure(Options.DefaultName, options);

            public void Configure(string name, TProviderOptions options)
            {
                // For example, the default name binds the root section, while a service named
                // "archive" binds the child section "archive".
                var section = name == Options.DefaultName ? this.rootConfigSection : this.rootConfigSection.GetSection(name);
                section.Bind(options);
            }
        }
    }
}
