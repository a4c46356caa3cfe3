/*
 * Sets the Hangfire background job server's worker count from the app's general configuration.
 */
using Hangfire;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Configuration;

public class BackgroundJobServerConfigurator(IOptions<AppGeneralConfig> appConfig) : 
    IConfigureOptions<BackgroundJobServerOptions>
{
    public void Configure(BackgroundJobServerOptions options)
    {
        // When the setting is absent, Hangfire's own default worker count is kept.
        if (appConfig.Value.BackgroundWorkerCount != null)
            options.WorkerCount = appConfig.Value.BackgroundWorkerCount.Value;
    }
}
