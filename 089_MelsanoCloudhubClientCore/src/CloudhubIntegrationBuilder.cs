/*
 * Wraps a service collection so that extension methods on the builder can keep adding Cloudhub
 * registrations to it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Cloudhub.ClientCore
{
    internal class CloudhubIntegrationBuilder : ICloudhubIntegrationBuilder
    {
        public IServiceCollection Services { get; }

        public CloudhubIntegrationBuilder(IServiceCollection services)
        {
            Services = services;
        }
    }
}
