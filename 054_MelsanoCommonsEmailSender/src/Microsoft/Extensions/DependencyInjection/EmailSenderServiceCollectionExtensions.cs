/*
 * DI extensions that register the email services and return a builder sharing one
 * EmailSenderProviderManager. Providers are added on that builder through AddProviderFactory.
 * Configure registers option binders for a configuration section and passes the section to the
 * provider manager.
 */
using System.Linq;
using Melsano.Commons.EmailSender;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection {
    public static class EmailSenderServiceCollectionExtensions {
        /// <summary>
        /// Registers the e-mail services: IEmailSenderFactory, and IEmailSender for the default service (scoped).
        /// Providers are added on the returned builder, settings with Configure.
        /// </summary>
        public static IEmailSenderBuilder AddEmailSender(this IServiceCollection services) {
            // Reuses a manager instance registered by an earlier call, so repeated calls share
            // provider registrations. A manager registered without an instance yields null here,
            // and a new one is created.
            var providerManager = (EmailSenderProviderManager)services.LastOrDefault(d => d.ServiceType == typeof(EmailSenderProviderManager))?.ImplementationInstance
                ?? new EmailSenderProviderManager();
            // TryAdd keeps the first registration when the method runs again.
            services.TryAddSingleton(providerManager);
            services.TryAddTransient<IEmailSenderFactory, EmailSenderFactory>();
            // Creates the default-named sender once per scope. The container disposes it at scope
            // end, which also disposes its provider.
            services.TryAddScoped<IEmailSender>(sp => sp.GetRequiredService<IEmailSenderFactory>().CreateEmailSender());
            return new EmailSenderBuilder(services, providerManager);
        }
    }

    public static class EmailSenderBuilderExtensions {
        public static IEmailSenderBuilder AddProviderFactory<TProviderOptions, TProviderFactory>(this IEmailSenderBuilder builder, string providerType, bool isStandardSmtpProvider = false)
            where TProviderOptions : class, new()
            where TProviderFactory : class, IEmailSenderProviderFactory<TProviderOptions> {
            // The builder's provider manager records the factory for this type and registers it
            // with the builder's services.
            builder.ProviderManager.AddProviderFactory<TProviderOptions, TProviderFactory>(builder.Services, providerType, isStandardSmtpProvider);
            return builder;
        }

        /// <summary>
        /// The root section configures the default service, each child section with a Type a named service.
        /// </summary>
        public static IEmailSenderBuilder Configure(this IEmailSenderBuilder builder, IConfigurationSection configurationSection) {
            // Added rather than tried, so every Configure call contributes a binder. They run in
            // registration order, and later sections overwrite values bound earlier.
            builder.Services.AddSingleton<IConfigureOptions<EmailSenderOptions>>(new EmailSenderProviderConfigurator<EmailSenderOptions>(configurationSection));
            // Flags and named services from every configured section accumulate.
            builder.Services.AddSingleton<IConfigureOptions<EmailSenderServicesOptions>>(new EmailSenderServicesConfigurator(configurationSection));
            builder.ProviderManager.Configure(builder.Services, configurationSection);
            return builder;
        }
    }
}
