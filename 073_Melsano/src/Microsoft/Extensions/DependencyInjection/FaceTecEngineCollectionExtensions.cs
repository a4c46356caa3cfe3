/*
 * Registers the engine. It adds the client, exposes the registered IFaceTecHttpClient as the
 * concrete FaceTecHttpClient that the engine's constructor needs, adds the engine as a singleton,
 * attaches the browser SDK header policy configurator, and returns a builder for further setup.
 */
using Melsano.Commons.SecurityHeaders;
using Melsano.FaceTec.Client;
using Melsano.FaceTec.Engine;
using Melsano.FaceTec.Engine.Services;
using System;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class FaceTecEngineCollectionExtensions
    {
        public static IFaceTecEngineIntegrationBuilder AddFaceTecEngine(this IServiceCollection services)
        {
            IFaceTecClientIntegrationBuilder client = services.AddFaceTecClient();
            // The cast throws at resolution time if the registered client is another
            // implementation.
            services.AddTransient(s => (FaceTecHttpClient)s.GetRequiredService<IFaceTecHttpClient>());
            services.AddSingleton<IFaceTecEngine, FaceTecEngine>();

            try
            {
                services.AddSecurityHeaders()
                        .AddConfigurator<FaceTecHeaderPolicySetConfigurator>();
            }
            catch (Exception e)
            {
                // Wraps any failure with a message that names this setup step.
                throw new Exception("Error configuring security headers", e);
            }

            return new FaceTecEngineIntegrationBuilder(services, client);
        }
    }
}
