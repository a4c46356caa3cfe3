/*
 * Registers the four Acertpix services and their authenticator with dependency injection. Every
 * client built here, typed or named, uses AcertpixHttpMessageHandler as its primary handler. The
 * handler is registered in the container so those builders can resolve it. The authenticator is
 * one singleton with its own client, named after its full type name.
 */
using System.Net.Http;
using Melsano.AmpliaRegNg.Site.Services.Acertpix;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AcertpixServiceCollectionExtensions
    {
        public static IServiceCollection AddAcertpixServices(this IServiceCollection services)
        {
            services.addAcertpixService<DocumentoscopiaProService>();
            services.addAcertpixService<DocumentoscopiaScoreService>();
            services.addAcertpixService<DocumentoscopiaLiteService>();
            services.addAcertpixService<FacematchService>();

            services.AddScoped<AcertpixAnalysisProcessor>();

            services.AddSingleton<IAcertpixAuthenticator, AcertpixAuthenticator>();
            services.AddHttpClient(typeof(AcertpixAuthenticator).FullName)
                .ConfigurePrimaryHttpMessageHandler<AcertpixHttpMessageHandler>();
            services.AddTransient<AcertpixHttpMessageHandler>();

            return services;
        }

        private static IServiceCollection addAcertpixService<TService>(this IServiceCollection services) where TService : class
        {
            services.AddHttpClient<TService>()
                    .ConfigurePrimaryHttpMessageHandler<AcertpixHttpMessageHandler>();
            // This scoped registration comes after the typed-client one, so it wins when TService
            // is resolved, and each scope gets one instance. The HttpClient is fetched by the
            // type's short Name, the name under which AddHttpClient<TService>() stored the handler
            // setup.
            services.AddScoped<TService>(sp => sp.GetRequiredService<ITypedHttpClientFactory<TService>>()
                .CreateClient(sp.GetRequiredService<IHttpClientFactory>().CreateClient(typeof(TService).Name)));

            return services;
        }
    }
}
