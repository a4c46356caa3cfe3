/*
 * Carries the service collection together with the client builder, so engine extension methods can
 * register services and configure the underlying client in one chain.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.FaceTec.Engine
{
    class FaceTecEngineIntegrationBuilder : IFaceTecEngineIntegrationBuilder
    {
        public IServiceCollection Services { get; }
        public IFaceTecClientIntegrationBuilder Client { get; }

        public FaceTecEngineIntegrationBuilder(IServiceCollection services, IFaceTecClientIntegrationBuilder client)
        {
            Services = services;
            Client = client;
        }
    }
}
