using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Provides access to the Trust Services environment and services.
    /// </summary>
    public interface IBrazilTrustServicesBuilder
    {
        /// <summary>
        /// Gets the service collection for the session environment.
        /// </summary>
        /// <value>The service collection.</value>
        IServiceCollection Services { get; }
    }
}
