/*
 * Exposes the service collection that builder extension methods register into.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Cloudhub.ClientCore
{
    public interface ICloudhubIntegrationBuilder
    {
        IServiceCollection Services { get; }
    }
}
