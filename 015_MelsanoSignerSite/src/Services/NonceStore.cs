/*
 * Keeps nonces as blobs in the Nonces folder, each named by the lowercase hex of its bytes. Store
 * writes one. CheckAndRemove deletes it, returning true when the delete completes and false, after
 * logging, when it throws. Both block on the async storage calls.
 */
using System;
using System.Threading.Tasks;
using Melsano.Pki.Stores;
using Melsano.Signer.Site.Classes;
using Melsano.Commons.BlobStorage;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services;

public class NonceStore : INonceStore
{
    private readonly IBlobStorage<BlobStorageFolders> blobStorage;
    private readonly ILogger<NonceStore> logger;

    public NonceStore(IBlobStorage<BlobStorageFolders> blobStorage, ILogger<NonceStore> logger)
    {
        this.blobStorage = blobStorage;
        this.logger = logger;
    }

    /// <summary>
    /// For bytes 0xAB, 0x01 the converter gives "AB-01", which becomes "ab01", so equal byte arrays
    /// always name the same blob.
    /// </summary>
    private string getNonceName(byte[] nonce)
    {
        // Get the nonce in hex with invariant culture and dash as separator of numbers. Replace the dash to remove them.
        return BitConverter.ToString(nonce).ToLowerInvariant().Replace("-", "");
    }

    public bool CheckAndRemove(byte[] nonce)
    {
        var name = getNonceName(nonce);

        try
        {
            // Task.Run with GetResult blocks until the delete ends and rethrows its exception
            // unwrapped, so the catch sees the storage error itself.
            Task.Run(() => blobStorage.DeleteAsync(BlobStorageFolders.Nonces, name)).GetAwaiter().GetResult();
            return true;
        }
        catch (Exception e)
        {
            logger.LogError(e, "Could not delete nonce {Nonce}", name);
        }

        return false;
    }

    public void Store(byte[] nonce)
    {
        var name = getNonceName(nonce);

        // Unlike CheckAndRemove, failures here are not caught and reach the caller.
        Task.Run(() => blobStorage.PutAsync(BlobStorageFolders.Nonces, name, nonce)).GetAwaiter().GetResult();
    }
}
