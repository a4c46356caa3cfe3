/*
 * Wraps the service collection so that builder extension methods can add more registrations to it.
 */
namespace Microsoft.Extensions.DependencyInjection
{
    internal class BrazilTrustServicesBuilder : IBrazilTrustServicesBuilder
    {
        public IServiceCollection Services { get; }

        public BrazilTrustServicesBuilder(IServiceCollection services)
        {
            Services = services;
        }
    }
}
