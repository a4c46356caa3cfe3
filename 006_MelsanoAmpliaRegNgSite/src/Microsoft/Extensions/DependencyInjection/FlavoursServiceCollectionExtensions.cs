using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.AmpliaRegNg.Site.Services.Flavours.Brazil;
using Melsano.AmpliaRegNg.Site.Services.Flavours.CaboVerde;
using Melsano.AmpliaRegNg.Site.Services.Flavours.Paraguay;
using Microsoft.Extensions.Options;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Provides methods to register flavour services into an <see cref="IServiceCollection"/>
    /// </summary>
    public static class FlavoursServiceCollectionExtensions
    {
        /// <summary>
        /// Adds configured flavour services to an <see cref="IServiceCollection"/> 
        /// </summary>
        /// <param name="services">The <see cref="IServiceCollection"/> to add services to.</param>
        /// <returns>The <see cref="IServiceCollection"/> so that additional calls can be chained.</returns>
        public static IServiceCollection AddFlavourServices(this IServiceCollection services)
        {

            // Each call below must register its own resolver type, because the factory further
            // down asks for those resolvers with GetRequiredService, which throws when a type is
            // missing.
            services
                .AddBrazilServices()
                .AddParaguayServices()
                .AddCaboVerdeServices();

            // The resolver is chosen from the configured flavour every time it is requested. An
            // unknown flavour throws NotSupportedException at that point, not at startup.
            services.AddTransient<IServiceResolver>(svcs =>
            {
                var flavour = svcs.GetRequiredService<IOptions<AppGeneralConfig>>().Value.Flavour;
                switch (flavour)
                {
                    case Flavours.ALR_BRAZIL: return svcs.GetRequiredService<BrazilServiceResolver>();
                    case Flavours.ALR_PARAGUAY: return svcs.GetRequiredService<ParaguayServiceResolver>();
                    case Flavours.ALR_CAPE_VERT: return svcs.GetRequiredService<CaboVerdeServiceResolver>();
                    default: throw new NotSupportedException();
                };
            });

            // As a singleton, the flavour service is resolved once from the first resolver used,
            // so a later change to Flavour does not affect it.
            services.AddSingleton<IFlavourService>(svcs =>
            {
                var serviceResolver = svcs.GetRequiredService<IServiceResolver>();
                return serviceResolver.GetFlavourService(svcs);
            });

            return services;
        }
    }
}
