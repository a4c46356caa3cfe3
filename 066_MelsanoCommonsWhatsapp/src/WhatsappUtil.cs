/*
 * Turns the current thread's UI culture into the language code format used for Whatsapp templates,
 * with an underscore before the region. "pt-PT" becomes "pt_PT", neutral "pt" becomes "pt_BR", and
 * any other language, such as "en-US", is reduced to "en".
 */
using System;
using System.Linq;
using System.Threading;

namespace Melsano.Commons.Whatsapp;

public static class WhatsappUtil
{
	public const string PortugueseLanguageCode = "pt";
	public const string RegionalSeparator = "_";

	public static string GetCurrentLanguageCode()
	{
		// Languages listed here always go out with a region; all others go out as the bare
		// two-letter code.
		var simpleLanguageOverridingCultures = new[]
		{
			PortugueseLanguageCode
		};
		var culture = Thread.CurrentThread.CurrentUICulture;
		if (simpleLanguageOverridingCultures.Contains(culture.TwoLetterISOLanguageName)) {
			if (culture.Name == culture.TwoLetterISOLanguageName) {
				// CultureInfo is in simple language mode
				// We need a regional modifier to sent to Whatsapp
				if (culture.Name == PortugueseLanguageCode) {
					// In case of Portuguese, we can bluntly
					// send code for Brazil
					// (beacuse their population size makes this
					//  the safest guess for now)
					return "pt_BR";
				}
				else {
					// If we don't have a backup strategy
					// for this culture, we cannot reliably
					// handle this situation.
					throw new Exception(
						$"Could not determine regional modifier for culture {culture.Name}"
					);
				}
			}
			else {
				// Replace hifen ("pt-BR") with underscore ("pt_BR")
				return culture.Name.Replace("-", RegionalSeparator);
			}
		}
		else {
			// Use just language ("en", "es") and rely on optional
			// consumer parameter
			return culture.TwoLetterISOLanguageName;
		}
	}
}
