/*
 * Resolves the Paraguay flavour service from the DI container, throwing InvalidOperationException
 * if the service is not registered.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Melsano.AmpliaRegNg.Site.Services.Flavours.Paraguay
{
    public class ParaguayServiceResolver : IServiceResolver
    {
        public IFlavourService GetFlavourService(IServiceProvider serviceProvider)
        {
            return serviceProvider.GetRequiredService<ParaguayFlavourService>();
        }
    }
}
