/*
 * Keeps a document types switch and a comma-separated list of enabled types, parsing the list into
 * DocumentTypes values so callers can check whether one type is on.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration
{
    public class DocumentTypesConfig
    {
        public bool Enabled { get; set; } = false;
        public string EnabledOptions { get; set; }
    }

    public static class DocumentTypesConfigExtensions
    {
        /// <summary>
        /// Null gives an empty list; entries are trimmed, and an unknown name makes Enum.Parse
        /// throw.
        /// </summary>
        public static List<DocumentTypes> GetDocumentTypes(this DocumentTypesConfig config) =>
            (config.EnabledOptions ?? "")
            .Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(a => (DocumentTypes)Enum.Parse(typeof(DocumentTypes), a.Trim()))
            .ToList();

        /// <summary>
        /// Reparses the list on every call and is false whenever Enabled is off.
        /// </summary>
        public static bool IsDocumentTypeEnabled(this DocumentTypesConfig config, DocumentTypes documentType) =>
            config.Enabled && config.GetDocumentTypes().Contains(documentType);
    }
}
