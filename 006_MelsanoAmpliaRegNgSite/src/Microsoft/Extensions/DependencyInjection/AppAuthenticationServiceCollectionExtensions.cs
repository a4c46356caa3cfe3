/*
 * Registers DeviceTokenAuthenticationMiddleware as a scoped service and hooks it into the Spa
 * engine request pipeline after the engine's post-authentication step.
 */
using Melsano.AmpliaRegNg.Site.Authentication;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AppAuthenticationServiceCollectionExtensions
    {
        public static IServiceCollection AddAppAuthentication(this IServiceCollection services)
        {
            services.AddScoped<DeviceTokenAuthenticationMiddleware>();

            services.Configure<MelsanoSpaRequestPipelineOptions>(options =>
            {
                // This is an assignment, so it replaces any callback set earlier on the same
                // options.
                options.AfterUseEnginePostAuthentication = (appBuilder) => appBuilder.UseMiddleware<DeviceTokenAuthenticationMiddleware>();
            });

            return services;
        }
    }
}
