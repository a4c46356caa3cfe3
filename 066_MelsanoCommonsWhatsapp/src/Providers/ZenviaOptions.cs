/*
 * Zenvia connection settings; LanguageTemplateMap maps "templateName-languageCode" keys to the
 * template ids actually sent.
 */
using System.Collections.Generic;

namespace Melsano.Commons.Whatsapp.Providers
{
    public class ZenviaOptions
    {
        public string ApiToken { get; set; }

        public string Endpoint { get; set; } = "https://api.zenvia.com";

        public string PhoneNumber { get; set; }

        public Dictionary<string, string> LanguageTemplateMap { get; set; }
    }
}
