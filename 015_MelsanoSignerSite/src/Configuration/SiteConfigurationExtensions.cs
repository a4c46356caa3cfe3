using Microsoft.Extensions.Configuration;

namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Reads of the site's General section that Startup needs before the options are built.
/// </summary>
public static class SiteConfigurationExtensions
{
	public static IConfigurationSection GetGeneralSection(this IConfiguration configuration)
		=> configuration.GetSection("General");

	/// <summary>
	/// General:UseCustomStaticHomePage, off when absent.
	/// </summary>
	public static bool IsCustomStaticPageEnabled(this IConfiguration configuration)
		=> configuration.GetGeneralSection().GetValue<bool>(nameof(AppGeneralConfig.UseCustomStaticHomePage));
}
