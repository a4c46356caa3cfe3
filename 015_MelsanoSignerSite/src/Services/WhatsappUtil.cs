/*
 * Maps the current thread's UI culture to a language code for WhatsApp templates, adding a
 * regional part only for Portuguese.
 */
namespace Melsano.Signer.Site.Services;

public static class WhatsappUtil
{
    public const string PortugueseLanguageCode = "pt";
    public const string RegionalSeparator = "_";

    public static string GetCurrentLanguageCode()
    {
        var allowedLanguageCodes = new[] { PortugueseLanguageCode };
        var currentCultureInfo = System.Threading.Thread.CurrentThread.CurrentUICulture;

        // Neutral "pt" becomes "pt_BR" and "pt-PT" becomes "pt_PT". Any other culture returns only
        // its two-letter code, so "en-US" gives "en".
        if (allowedLanguageCodes.Contains(currentCultureInfo.TwoLetterISOLanguageName))
        {
            if (currentCultureInfo.Name == currentCultureInfo.TwoLetterISOLanguageName)
            {
                if (currentCultureInfo.Name == PortugueseLanguageCode)
                {
                    return "pt_BR";
                }
                else
                {
                    throw new Exception($"Could not determine regional modifier for culture {currentCultureInfo.Name}");
                }
            }

            return currentCultureInfo.Name.Replace("-", "_");
        }

        return currentCultureInfo.TwoLetterISOLanguageName;
    }
}
