/*
 * Applies a configuration section to the underlying client and registers the CORS policy named by
 * the SDK files controller. That policy lets any origin, header and method reach those static
 * files.
 */
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.FaceTec.Engine
{
    public static class FaceTecEngineIntegrationBuilderExtensions
    {
        public static IFaceTecEngineIntegrationBuilder Configure(this IFaceTecEngineIntegrationBuilder builder, Microsoft.Extensions.Configuration.IConfigurationSection configuration)
        {
            builder.Client.Configure(configuration);

            builder.Services.Configure<CorsOptions>(options =>
            {
                options.AddPolicy(FaceTecEngineConstants.StaticFilesPolicy, policy =>
                {
                    policy.AllowAnyOrigin()
                          .AllowAnyHeader()
                          .AllowAnyMethod();
                });
            });

            // Returns the same builder so calls can be chained.
            return builder;
        }
    }
}
