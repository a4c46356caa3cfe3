/*
 * Saves and loads certificate signing requests as text blobs in the KeyCsrs folder, one per key
 * Guid. Text is converted with ASCII in both directions, so characters outside ASCII do not
 * survive a round trip. The extension methods accept a SigningKey in place of its Id and can
 * decode the stored text into a Csr.
 */
using System.Text;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;

namespace Melsano.Amplia.Site.Services;


public class KeyCsrStore(BlobStorage blobStorage) : IKeyCsrStore
{
    public async Task<string> GetAsync(Guid id)
    {
        byte[] csrContent = await blobStorage.GetAsync(BlobStorageFolders.KeyCsrs, id.ToString());

        return Encoding.GetString(csrContent);
    }
    
    
    public async Task<BlobInfo> PutAsync(Guid id, string csr)
    {
        // The upload and the digest come from one call, and its BlobInfo is returned unchanged.
        var blobInfo = await blobStorage.PutAndComputeDigestAsync(
            BlobStorageFolders.KeyCsrs, id.ToString(), Encoding.GetBytes(csr));
        
        return blobInfo;
    }
    
    
    private static readonly System.Text.Encoding Encoding = System.Text.Encoding.ASCII;
}


public static class KeyCsrStoreExtensions
{
    public static Task<string> GetAsync(this IKeyCsrStore store, SigningKey key)
    {
        return store.GetAsync(key.Id);
    }
    
    public static Task<Csr> GetCsrAsync(this IKeyCsrStore store, SigningKey key)
    {
        return store.GetCsrAsync(key.Id);
    }


    public static async Task<Csr> GetCsrAsync(this IKeyCsrStore store, Guid keyId)
    {
        string csr = await store.GetAsync(keyId);
                
        return Csr.Decode(csr);
    }

    
    public static Task<BlobInfo> PutAsync(this IKeyCsrStore store, SigningKey key, string csr)
    {
        return store.PutAsync(key.Id, csr);
    }
}
