using Melsano.Commons.SecurityHeaders.Services;
using Melsano.Commons.SecurityHeaders.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Melsano.Commons.SecurityHeaders
{
    /// <summary>
    /// Extension methods for configuring Security Headers options
    /// </summary>
    public static class SecurityHeadersBuilderExtensions
    {
        /// <summary>
        /// Registers a configurator type <see cref="IConfigureOptions{TOptions}"/> as a singleton.
        /// </summary>
        /// <typeparam name="TConfigurator">The type of the singleton configurator to be registered.</typeparam>
        /// <param name="builder">The Security Headers builder.</param>
        /// <returns>The value of <paramref name="builder" />.</returns>
        public static ISecurityHeadersBuilder AddConfigurator<TConfigurator>(this ISecurityHeadersBuilder builder)
            where TConfigurator : class, IConfigureOptions<HeaderPolicySetOptions>
        {
            // Plain Add, not TryAdd, so several configurators stack and run in the order they were
            // registered.
            builder.Services.AddSingleton<IConfigureOptions<HeaderPolicySetOptions>, TConfigurator>();

            return builder;
        }

        /// <summary>
        /// Registers a configurator type <see cref="IConfigureOptions{TOptions}"/> as a scoped.
        /// </summary>
        /// <typeparam name="TConfigurator">The type of the scoped configurator to be registered.</typeparam>
        /// <param name="builder">The Security Headers builder.</param>
        /// <returns>The value of <paramref name="builder" />.</returns>
        public static ISecurityHeadersBuilder AddScopedConfigurator<TConfigurator>(this ISecurityHeadersBuilder builder)
            where TConfigurator : class, IConfigureOptions<HeaderPolicySetOptions>
        {
            // A scoped configurator can only be used when options are resolved per request, as the
            // snapshot in the default options provider is.
            builder.Services.AddScoped<IConfigureOptions<HeaderPolicySetOptions>, TConfigurator>();

            return builder;
        }

        /// <summary>
        /// Configure selected options from a configuration section. 
        /// </summary>
        /// <param name="builder">The Security Headers builder.</param>
        /// <param name="configurationSection">The configuration section containing the strings or keyword enums.</param>
        /// <returns>The value of <paramref name="builder" />.</returns>
        /// <remarks>The configuration section for each domain must contain a domains array element. 
        /// The permissions-policy directive domains may be defined as strings or as the keywords defined by <see cref="PermissionsPolicy"/>.</remarks> 
        public static ISecurityHeadersBuilder PostConfigure(this ISecurityHeadersBuilder builder, IConfigurationSection configurationSection)
        {
            ArgumentNullException.ThrowIfNull(configurationSection);

            // TryAdd means only the first section registered takes effect, and later calls are
            // ignored.
            builder.Services.TryAddSingleton<IPostConfigureOptions<HeaderPolicySetOptions>>(new SecurityHeadersPostConfigurator(configurationSection));

            return builder;
        }

        /// <summary>
        /// Used to override the default <see cref="IHeaderPolicySetOptionsProvider"/> implementation.
        /// </summary>
        /// <param name="builder">The Security Headers builder.</param>
        /// <returns>The value of <paramref name="builder" />.</returns>
        public static ISecurityHeadersBuilder UseOptionsProvider<TOptionsProvider>(this ISecurityHeadersBuilder builder)
            where TOptionsProvider : class, IHeaderPolicySetOptionsProvider
        {
            // Replace removes the default scoped registration. Registering with Add instead would
            // leave both, and the last one would win.
            builder.Services.Replace(ServiceDescriptor.Scoped<IHeaderPolicySetOptionsProvider, TOptionsProvider>());

            return builder;
        }
    }
}
