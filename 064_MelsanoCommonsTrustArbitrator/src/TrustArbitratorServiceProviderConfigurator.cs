using System;
using System.Collections.Generic;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;



namespace Melsano.Commons.TrustArbitrator
{
    /// <summary>
    /// Configuration for a Trust Arbitrator service provider.
    /// </summary>
    /// <typeparam name="TProviderOptions">The configuration options.</typeparam>
    internal class TrustArbitratorServiceProviderConfigurator<TProviderOptions> : IConfigureNamedOptions<TProviderOptions>
        where TProviderOptions : class
    {
        /// <summary>
        /// Lookups ignore case, matching the services configurator.
        /// </summary>
        private readonly Dictionary<string, IConfigurationSection> serviceConfigSections
            = new Dictionary<string, IConfigurationSection>(StringComparer.InvariantCultureIgnoreCase);

        public IConfigurationSection? RootConfigSection { get; set; }


        public void AddServiceConfig(string name, IConfigurationSection configSection)
        {
            // Throws on a duplicate name, compared case-insensitively.
            serviceConfigSections.Add(name, configSection);
        }


        /// <summary>
        /// Configures the <see cref="TProviderOptions"/> instance.
        /// </summary>
        /// <param name="options">The options instance to configure.</param>
        public void Configure(TProviderOptions options)
        {
            Configure(Microsoft.Extensions.Options.Options.DefaultName, options);
        }


        /// <summary>
        /// Configures the <see cref="TProviderOptions" /> instance.
        /// </summary>
        /// <param name="name">The name of the <see cref="TProviderOptions"/> instance.</param>
        /// <param name="options">The <see cref="TProviderOptions"/> instance to configure.</param>
        public void Configure(string name, TProviderOptions options)
        {
            IConfigurationSection? serviceConfigSection;

            // The empty name binds the root section directly and never fails for a missing
            // section.
            if (name == Microsoft.Extensions.Options.Options.DefaultName) // "" is the "default" in Options.DefaultName.
                serviceConfigSection = RootConfigSection;
            else
            {
                // A name not added explicitly falls back to the child section of the root with
                // that key, for example "Signer" reads the "Signer" subsection; this needs
                // RootConfigSection to be set.
                if (!serviceConfigSections.TryGetValue(name, out serviceConfigSection))
                    serviceConfigSection = RootConfigSection!.GetSection(name);

                // A named service with no matching section is an error rather than a silently
                // empty options object.
                if (!serviceConfigSection.Exists())
                    throw new InvalidOperationException($"Trust arbitrator not configured: '{name}'");
            }

            serviceConfigSection?.Bind(options);
        }
    }
}
