/*
 * Returns a MemoryStream built from a signed file stream, its MIME type and a key; document is
 * optional.
 */
using Melsano.Signer.Site.Entities;

namespace Melsano.Signer.Site.Services
{
    public interface ISigningTagsHelper
    {
        Task<MemoryStream> GenerateSigningTagsAsync(MemoryStream signedFile, string mimeType, string key, Document document = null);
    }
}
