/*
 * Exposes the service collection so extensions such as Configure can register options.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public interface IDatavalidIntegrationBuilder
    {
        IServiceCollection Services { get; }
    }
}
