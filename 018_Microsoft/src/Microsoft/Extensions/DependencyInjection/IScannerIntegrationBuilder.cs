using Microsoft.Extensions.Configuration;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Defines the builder interface for extended functionality on the <see cref="IServiceCollection"/>.
    /// </summary>
    public interface IScannerIntegrationBuilder
    {
        /// <summary>
        /// Gets the service collection for this <see cref="IScannerIntegrationBuilder"/>.
        /// </summary>
        IServiceCollection Services { get; }
    }
}
