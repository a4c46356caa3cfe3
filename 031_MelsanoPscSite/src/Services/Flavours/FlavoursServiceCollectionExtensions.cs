/*
 * Registers both flavour services as singletons, plus an IFlavourService singleton whose factory
 * picks one of them from the configured Flavour value.
 */
using System;
using Melsano.Psc.Api;
using Melsano.Psc.Site.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Services.Flavours;

public static class FlavoursServiceCollectionExtensions
{
    public static IServiceCollection AddFlavourServices(
        this IServiceCollection services)
    {
        services.AddSingleton<StandardFlavourService>();
        services.AddSingleton<DigitalSignFlavourService>();
    
        // factory is used to specify the "current" implementation of IFlavourService
        services.AddSingleton<IFlavourService>((svcs) => 
        {
            // Read once, on the first resolve of IFlavourService; the choice then stays fixed for
            // the container's lifetime.
            var currentFlavour = svcs.GetRequiredService<IOptions<AppGeneralConfig>>().Value.Flavour;
            // An unrecognised flavour throws NotSupportedException at that first resolve, not
            // during registration.
            return currentFlavour switch
            {
                Melsano.Psc.Api.Flavours.Normal => svcs.GetRequiredService<StandardFlavourService>(),
                Melsano.Psc.Api.Flavours.DigitalSignature => svcs.GetRequiredService<DigitalSignFlavourService>(),
                _ => throw new NotSupportedException()
            };
        });         
        return services;
    }        
}
