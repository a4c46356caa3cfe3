/*
 * Exposes the service collection so that further scanner setup can be chained.
 */
namespace Microsoft.Extensions.DependencyInjection
{
    public interface IScannerIntegrationBuilder
    {
        IServiceCollection Services { get; }
    }
}
