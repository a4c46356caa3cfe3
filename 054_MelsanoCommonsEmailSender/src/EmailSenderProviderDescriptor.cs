/*
 * Describes how a provider type registers its services and creates providers, and binds email
 * options from configuration. The default service binds to the root section and a named service to
 * the child section of that name. A separate configurator collects which named services exist and
 * what flags are set.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.EmailSender {
    internal class EmailSenderProviderDescriptor {
        /// <summary>
        /// Registers a provider type's services from a configuration section. CreateProvider builds
        /// a provider for a given service name.
        /// </summary>
        public Action<IServiceCollection, IConfigurationSection> Configure { get; set; }
        public Func<IServiceProvider, string, IEmailSenderProvider> CreateProvider { get; set; }
    }

    /// <summary>
    /// Binds options of the default service from the root section, and of a named service from the child
    /// section of that name.
    /// </summary>
    internal class EmailSenderProviderConfigurator<TOptions> : IConfigureNamedOptions<TOptions> where TOptions : class {
        private readonly IConfigurationSection rootConfigSection;

        public EmailSenderProviderConfigurator(IConfigurationSection configSection) {
            this.rootConfigSection = configSection;
        }

        public void Configure(TOptions options) => Configure(Options.DefaultName, options);

        public void Configure(string name, TOptions options) {
            // For the name "Marketing", the section "Marketing" under the root is bound. The
            // default name binds the root itself.
            var section = name == Options.DefaultName ? rootConfigSection : rootConfigSection.GetSection(name);
            section.Bind(options);
        }
    }

    internal class EmailSenderServicesConfigurator : IConfigureOptions<EmailSenderServicesOptions> {
        private readonly IConfigurationSection configSection;

        public EmailSenderServicesConfigurator(IConfigurationSection configSection) {
            this.configSection = configSection;
        }

        public void Configure(EmailSenderServicesOptions options) {
            // The |= only sets flags, so a section without them never clears a flag that another
            // configurator set.
            options.HasDefaultNamedService |= !string.IsNullOrEmpty(configSection["Type"]);
            options.EnableSensitiveDataLogging |= configSection.GetValue<bool>("EnableSensitiveDataLogging");
            // Each child with a Type becomes a named service. The Contains check keeps a name
            // listed once when several sections configure it.
            foreach (var child in configSection.GetChildren()) {
                if (!string.IsNullOrEmpty(child["Type"]) && !options.NamedServices.Contains(child.Key)) {
                    options.NamedServices.Add(child.Key);
                }
            }
        }
    }
}
