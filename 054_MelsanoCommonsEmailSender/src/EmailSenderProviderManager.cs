/*
 * Keeps a registry of email sender provider types by name and wires their options into dependency
 * injection. Each provider type gets a descriptor: its Configure delegate binds options from a
 * configuration section, and its CreateProvider delegate later builds a named provider. Sections
 * and provider types can be added in either order, because each call applies itself to everything
 * the other has already recorded.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Commons.EmailSender {
    public class EmailSenderProviderManager {
        /// <summary>
        /// Keys ignore case, so "SendGrid" and "sendgrid" share one entry.
        /// </summary>
        private readonly Dictionary<string, EmailSenderProviderDescriptor> providers = new Dictionary<string, EmailSenderProviderDescriptor>(StringComparer.OrdinalIgnoreCase);
        private EmailSenderProviderDescriptor standardSmtpProvider;
        /// <summary>
        /// Sections are kept so that provider types added after Configure still receive them.
        /// </summary>
        private readonly List<IConfigurationSection> configSections = new List<IConfigurationSection>();

        /// <summary>
        /// Adds a provider type that can be used by email senders.
        /// </summary>
        public void AddProviderFactory<TProviderOptions, TProviderFactory>(IServiceCollection services, string providerTypeName, bool isStandardSmtpProvider = false)
            where TProviderOptions : class, new()
            where TProviderFactory : class, IEmailSenderProviderFactory<TProviderOptions> {

            var desc = new EmailSenderProviderDescriptor() {
                Configure = (IServiceCollection svcs, IConfigurationSection configSection) => {
                    // Each section adds a separate IConfigureOptions singleton, so options for one
                    // type can come from several sections.
                    svcs.AddSingleton<IConfigureOptions<TProviderOptions>>(new EmailSenderProviderConfigurator<TProviderOptions>(configSection));
                },
                CreateProvider = (rootServiceProvider, name) => {
                    var optsMon = rootServiceProvider.GetRequiredService<IOptionsMonitor<TProviderOptions>>();
                    // The options instance is chosen by the name passed to CreateProvider.
                    var opts = optsMon.Get(name);
                    var providerFactory = rootServiceProvider.GetRequiredService<TProviderFactory>();
                    return providerFactory.CreateProvider(name, opts);
                },
            };
            // Registering the same type name again replaces the earlier descriptor.
            providers[providerTypeName] = desc;
            if (isStandardSmtpProvider) {
                standardSmtpProvider = desc;
            }
            services.AddTransient<TProviderFactory>();
            // Replays earlier sections onto this new descriptor.
            foreach (var configSection in configSections) {
                desc.Configure(services, configSection);
            }
        }

        public void Configure(IServiceCollection services, IConfigurationSection configSection) {
            configSections.Add(configSection);
            foreach (var provider in providers.Values) {
                provider.Configure(services, configSection);
            }
        }


        internal EmailSenderProviderDescriptor GetProviderDescriptor(string providerTypeName) {
            // Throws even before the name is checked whenever nothing is registered.
            if (!this.providers.Any()) {
                throw new InvalidOperationException("Unable to resolve email sender provider (no providers registered)");
            }
            EmailSenderProviderDescriptor psp;
            // "Smtp" in any casing always resolves to the flagged standard provider, never to a
            // dictionary entry with that name.
            if (providerTypeName.Equals("Smtp", StringComparison.OrdinalIgnoreCase)) {
                psp = this.standardSmtpProvider ?? throw new Exception("No standard SMTP provider is registered");
            } else if (!this.providers.TryGetValue(providerTypeName, out psp)) {
                throw new InvalidOperationException($"Unable to resolve email sender provider of type '{providerTypeName}' (registered providers: {string.Join(", ", this.providers.Select(p => p.Key))})");
            }
            return psp;
        }
    }
}
