/*
 * Registers the Cabo Verde flavour: its resolver is created anew each time it is resolved, while
 * one flavour service instance lives for the whole application.
 */
using Melsano.AmpliaRegNg.Site.Services.Flavours.CaboVerde;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class CaboVerdeServiceCollectionExtensions
    {
        public static IServiceCollection AddCaboVerdeServices(this IServiceCollection services)
        {
            services.AddTransient<CaboVerdeServiceResolver>();
            services.AddSingleton<CaboVerdeFlavourService>();

            return services;
        }
    }
}
