/*
 * Produces a new in-memory copy of a signed file with signing tags, given its MIME type and key.
 */
using Melsano.Signer.Site.Entities;
using System.IO;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services
{
    public interface ISigningTagsHelper
    {
        Task<MemoryStream> GenerateSigningTagsAsync(MemoryStream signedFile, string mimeType, string key, Document document = null);
    }
}
