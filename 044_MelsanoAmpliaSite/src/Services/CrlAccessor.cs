/*
 * Returns the latest CRL of a CA repository. It answers from ICrlCache when an unexpired entry
 * exists, and otherwise reads the LatestCrls blob and caches what was read.
 */
using Melsano.Amplia.Site.Classes;
using Microsoft.Extensions.Logging;

namespace Melsano.Amplia.Site.Services;


public class CrlAccessor(
    ILogger<CrlAccessor> logger,
    ICrlCache crlCache,
    BlobStorage blobStorage) : ICrlAccessor
{
    public async Task<byte[]> GetAsync(string repositoryName)
    {
        // Normalizing first makes the cache and the blob use the same key for differently written
        // names.
        repositoryName = Util.NormalizeCARepositoryName(repositoryName);
        
        if (crlCache.TryGet(repositoryName, out byte[] crlContent)) {
            return crlContent;
        }
        
        try {
            crlContent = await blobStorage.GetIfExistsAsync(BlobStorageFolders.LatestCrls, repositoryName);
        }
        catch (Exception e) {
            logger.LogWarning(EventIds.CrlDownloadError, e, "Error downloading latest CRL for repository {RepoName}", repositoryName);
            throw;
        }
        
        crlCache.Put(repositoryName, crlContent);

        return crlContent;
    }
}
