/*
 * Resolves the Brazil flavour service from the dependency-injection container; GetRequiredService
 * throws when BrazilFlavourService is not registered.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Melsano.AmpliaRegNg.Site.Services.Flavours.Brazil
{
    public class BrazilServiceResolver : IServiceResolver
    {
        public IFlavourService GetFlavourService(IServiceProvider serviceProvider)
        {
            return serviceProvider.GetRequiredService<BrazilFlavourService>();
        }
    }
}
