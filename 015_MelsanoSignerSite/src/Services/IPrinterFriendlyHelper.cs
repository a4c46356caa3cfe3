/*
 * Builds derived versions of a signed file from a MemoryStream, its MIME type and a key, and
 * returns a MemoryStream. The settings storage id, document and external file are optional and
 * default to null.
 */
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services;

public interface IPrinterFriendlyHelper
{
    /// <summary>
    /// generateManifestOnly defaults to false.
    /// </summary>
    Task<MemoryStream> GeneratePrinterFriendlyVersionAsync(MemoryStream signedFile, string mimeType, string key, string printerFriendlySettingsStorageId = null, Document document = null, bool generateManifestOnly = false, ExternalFileDto externalFile = null);
    Task<MemoryStream> GenerateSignatureMarksVersionAsync(MemoryStream signedFile, string mimeType, string key, string printerFriendlySettingsStorageId = null, Document document = null);
}
