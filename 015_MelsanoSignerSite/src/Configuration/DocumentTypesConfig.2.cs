/*
 * Parses the comma-separated EnabledOptions into DocumentTypes values and checks whether a given
 * type is enabled.
 */
using Melsano.Signer.Api;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Signer.Site.Configuration
{
    public class DocumentTypesConfig
    {
        public bool Enabled { get; set; }
        public string EnabledOptions { get; set; }
    }

    public static class DocumentTypesConfigExtensions 
    {
        public static List<DocumentTypes> GetDocumentTypes(this DocumentTypesConfig config)
        {
            // Null gives an empty list; entries are trimmed and empty ones dropped, so "A, ,B"
            // yields [A, B]; Enum.Parse is case-sensitive and throws on an unknown name.
            return (config.EnabledOptions ?? "")
                        .Split(',', StringSplitOptions.RemoveEmptyEntries)
                        .Select(a => (DocumentTypes)Enum.Parse(typeof(DocumentTypes), a.Trim()))
                        .ToList();
        }

        public static bool IsDocumentTypeEnabled(this DocumentTypesConfig config, DocumentTypes documentType)
        {
            // False when Enabled is off; otherwise EnabledOptions is parsed again on every call.
            return config.Enabled && config.GetDocumentTypes().Contains(documentType);
        }
    }
}
