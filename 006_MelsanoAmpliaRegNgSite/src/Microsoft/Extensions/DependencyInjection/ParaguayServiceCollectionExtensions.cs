/*
 * Registers the Paraguay flavour: its resolver is transient, created on each resolution, and its
 * flavour service is a singleton shared by the whole application.
 */
using Melsano.AmpliaRegNg.Site.Services.Flavours.Paraguay;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class ParaguayServiceCollectionExtensions
    {
        public static IServiceCollection AddParaguayServices(this IServiceCollection services)
        {
            services.AddTransient<ParaguayServiceResolver>();
            services.AddSingleton<ParaguayFlavourService>();

            return services;
        }
    }
}
