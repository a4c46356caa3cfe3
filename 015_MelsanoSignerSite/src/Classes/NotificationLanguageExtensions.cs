using System.Globalization;
using Melsano.Signer.Api;
using Melsano.Spa.Engine.Configuration;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// The culture notifications are written in for a participant's notification language: Portuguese, Spanish or English
/// (the site's resource cultures), the instance's default culture when none is chosen. Written from the notification jobs.
/// </summary>
public static class NotificationLanguageExtensions
{
	public static CultureInfo GetCultureInfo(this GeneralConfig generalConfig, NotificationLanguage? language)
		=> generalConfig.GetCultureInfo(language switch
		{
			NotificationLanguage.Pt or NotificationLanguage.Portuguese => nameof(ResourceCultures.pt),
			NotificationLanguage.Es or NotificationLanguage.Spanish => nameof(ResourceCultures.es),
			NotificationLanguage.En or NotificationLanguage.English => nameof(ResourceCultures.en),
			_ => null,
		});
}
