using System;

namespace Melsano.TelreTo.Site.Services
{
    /// <summary>
    /// Service for generating a new document key
    /// </summary>
    public interface IDocumentKeyGenerator
    {
        /// <summary>
        /// The length of the generated key, in characters, including the checksum character.
        /// </summary>
        int Length { get; }

        /// <summary>
        /// A mask for display of the document key.
        /// </summary>
        string? Mask { get; }

        /// <summary>
        /// Generates a new key representing the Document of the specified Id.
        /// </summary>
        /// <param name="documentId">The document to generate the key for, or null to generate a new one.</param>
        /// <returns>The generated code, as a string.</returns>
        string Generate(Guid? documentId = default);

        /// <summary>
        /// Returns the Id of the Document referenced by the specified key.
        /// </summary>
        /// <param name="key">The document key to get the Id for.</param>
        /// <returns>The Guid of the document referenced by the code, or null if the key referenced no document.</returns>
        Guid? GetDocumentId(string key);

        /// <summary>
        /// Remove and reposition dashes, spaces and other invalid characters from key
        /// </summary>
        string Format(string key);

        /// <summary>
        /// Returns the formatted version of the document key.
        /// </summary>
        bool TryParse(string s, out string key);
    }
}
