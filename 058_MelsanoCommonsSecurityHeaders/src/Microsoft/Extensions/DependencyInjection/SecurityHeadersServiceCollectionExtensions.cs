using Melsano.Commons.SecurityHeaders;
using Melsano.Commons.SecurityHeaders.Configuration;
using Melsano.Commons.SecurityHeaders.Services;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Container for <see cref="IServiceCollection"/> extensions to register Security Headers services.
    /// </summary>
    public static class SecurityHeadersServiceCollectionExtensions
    {
        /// <summary>
        /// Adds security headers services to the <see cref="IServiceCollection"/>.
        /// </summary>
        /// <param name="services">The service collection to add the services to.</param>
        /// <param name="setupAction">
        /// An action to configure the <see cref="HeaderPolicySetOptions" />.
        /// </param>
        /// <returns>A builder to configure the security headers services.</returns>
        public static ISecurityHeadersBuilder AddSecurityHeaders(this IServiceCollection services, Action<HeaderPolicySetOptions> setupAction = null)
        {
            // Only registers a configuration action when one is given, so calling this with no
            // argument leaves options to configurators or a configuration section.
            if (setupAction != null)
                services.Configure(setupAction);

            // TryAdd keeps any implementation registered earlier, so callers can replace a service
            // by registering it before calling this method.
            services.TryAddSingleton<IHeaderPolicySetBuilder, HeaderPolicySetBuilder>();

            // Scoped so that each request reads the options snapshot of its own scope.
            services.TryAddScoped<IHeaderPolicySetOptionsProvider, HeaderPolicySetOptionsProvider>();
            services.TryAddScoped<IHeaderPolicySetSelector, HeaderPolicySetSelector>();
            services.TryAddScoped<IHeaderPolicySetProvider, HeaderPolicySetProvider>();

            services.TryAddScoped<ICustomHeadersProvider, CustomHeadersProvider>();

            // The builder carries the same collection so the extension methods can add to it.
            return new SecurityHeadersBuilder(services);
        }
    }
}
