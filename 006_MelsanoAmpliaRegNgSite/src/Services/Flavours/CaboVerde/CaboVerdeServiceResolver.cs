/*
 * Returns the Cabo Verde flavour service from the DI container; GetRequiredService throws
 * InvalidOperationException when it is not registered.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Melsano.AmpliaRegNg.Site.Services.Flavours.CaboVerde
{
    public class CaboVerdeServiceResolver : IServiceResolver
    {
        public IFlavourService GetFlavourService(IServiceProvider serviceProvider)
        {
            return serviceProvider.GetRequiredService<CaboVerdeFlavourService>();
        }
    }
}
