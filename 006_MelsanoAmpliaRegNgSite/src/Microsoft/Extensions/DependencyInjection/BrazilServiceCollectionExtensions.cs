/*
 * Registers the Brazil flavour: a new resolver on every request for one, and a single flavour
 * service shared for the application's lifetime.
 */
using Melsano.AmpliaRegNg.Site.Services.Flavours.Brazil;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class BrazilServiceCollectionExtensions
    {
        public static IServiceCollection AddBrazilServices(this IServiceCollection services)
        {
            services.AddTransient<BrazilServiceResolver>();
            services.AddSingleton<BrazilFlavourService>();

            return services;
        }
    }
}
