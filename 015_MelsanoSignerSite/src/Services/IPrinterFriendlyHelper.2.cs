/*
 * Produces new in-memory versions of a signed file: a printer-friendly version or only its
 * manifest, and a version carrying signature marks.
 */
using System.IO;
using System.Threading.Tasks;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services
{
    public interface IPrinterFriendlyHelper
    {
        /// <summary>
        /// Only the file, MIME type and key are required; the settings id, document, manifest-only
        /// flag and external file are optional.
        /// </summary>
        Task<MemoryStream> GeneratePrinterFriendlyVersionAsync(
            MemoryStream signedFile, 
            string mimeType, 
            string key, 
            string printerFriendlySettingsStorageId = null,
            Document document = null, 
            bool generateManifestOnly = false,
            ExternalFileDto externalFile = null
        );

        Task<MemoryStream> GenerateSignatureMarksVersionAsync(
            MemoryStream signedFile, 
            string mimeType, 
            string key, 
            string printerFriendlySettingsStorageId = null,
            Document document = null);
    }
}
