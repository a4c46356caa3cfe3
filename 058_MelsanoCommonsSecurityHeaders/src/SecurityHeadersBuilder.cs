using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.SecurityHeaders
{
    /// <summary>
    /// A builder for the Security Headers settings.
    /// </summary>
    internal class SecurityHeadersBuilder : ISecurityHeadersBuilder
    {
        /// <summary>
        /// Gets the Microsoft.Extensions.DependencyInjection.ServiceCollection.
        /// </summary>
        public IServiceCollection Services { get; }

        /// <summary>
        /// Initializes a new SecurityHeadersBuilder.
        /// </summary>
        /// <param name="services">The Microsoft.Extensions.DependencyInjection.ServiceCollection.</param>
        public SecurityHeadersBuilder(IServiceCollection services)
        {
            // Exposed so that extension methods can register more services.
            this.Services = services;
        }
    }
}
