/*
 * Exposes the services and the client builder so extension methods can extend engine setup.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.FaceTec.Engine
{
    public interface IFaceTecEngineIntegrationBuilder
    {
        IServiceCollection Services { get; }
        IFaceTecClientIntegrationBuilder Client { get; }
    }
}
