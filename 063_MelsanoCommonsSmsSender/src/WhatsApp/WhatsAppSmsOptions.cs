/*
 * Holds WhatsApp token settings: a language code, an optional template that overrides all others,
 * and a case-insensitive template renaming map.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Commons.SmsSender.WhatsApp
{
    public class WhatsAppSmsOptions
    {
        public string LanguageCode { get; set; }
        public string CatchallTemplate { get; set; }
        public Dictionary<string, string> TemplateMapping { get; } = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
    }
}
