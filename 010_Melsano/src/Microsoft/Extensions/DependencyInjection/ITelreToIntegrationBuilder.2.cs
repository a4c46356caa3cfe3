using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Defines a builder used to set up the TelreTo client library dependency injection.
    /// </summary>
    public interface ITelreToIntegrationBuilder
    {
        /// <summary>
        /// Gets the collection of dependency injection services associated with this builder.
        /// </summary>
        IServiceCollection Services { get; }
    }
}
