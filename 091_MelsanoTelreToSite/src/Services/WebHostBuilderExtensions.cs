/*
 * Delegates web host setup to UseMelsanoSpaWebHostBuilderConfiguration and returns its builder so
 * calls can be chained.
 */
using Microsoft.AspNetCore.Hosting;

namespace Melsano.TelreTo.Site.Services;

public static class WebHostBuilderExtensions
{
    public static IWebHostBuilder UseTelreToWebHostBuilderConfiguration(this IWebHostBuilder webHostBuilder)
    {
        return webHostBuilder.UseMelsanoSpaWebHostBuilderConfiguration();
    }
}
