using Melsano.TelreTo.Site.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Both configs bind the "General" section; the engine's queue poll interval takes the site's
/// value, whose default (3 s) is the site's own.
/// </summary>
public class GeneralConfigPostConfigurator(IOptions<AppGeneralConfig> appConfig) : IPostConfigureOptions<Melsano.Spa.Engine.Configuration.GeneralConfig>
{
	public void PostConfigure(string? name, Melsano.Spa.Engine.Configuration.GeneralConfig options)
	{
		options.BackgroundJobQueuePollInterval = appConfig.Value.BackgroundJobQueuePollInterval;
	}
}
