/*
 * Checks whether the RFB query configuration has a PFX, given inline or by path, and whether the
 * query is enabled.
 */
using Melsano.AmpliaRegNg.Site.Configuration;

namespace Melsano.AmpliaRegNg.Site.Classes;

public static class RfbQueryConfigExtensions
{
	public static bool IsEnabled(this RfbQueryConfig config)
	{
		// An explicit Enabled value wins. When it is null, the query is enabled if a PFX content
		// or path is set.
		return config.Enabled ?? IsConfigured(config);
	}

	public static bool IsConfigured(this RfbQueryConfig config)
	{
		return
			!string.IsNullOrEmpty(config.PfxContent) ||
			!string.IsNullOrEmpty(config.PfxPath);
	}
}
