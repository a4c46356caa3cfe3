/*
 * Records nonces as blobs in the Nonces folder and consumes them by deleting the blob, blocking on
 * each async storage call.
 */
using System;
using System.Threading.Tasks;
using Melsano.Commons.BlobStorage;
using Melsano.Pki.Stores;
using Melsano.Signer.Site.Classes;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services;

public class NonceStore(
    IBlobStorage<BlobStorageFolders> blobStorage,
    ILogger<NonceStore> logger
) : INonceStore
{
	/// <summary>
	/// Names a blob by the nonce's lowercase hex, e.g. bytes 0A FF become "0aff".
	/// </summary>
	private string getNonceName(byte[] nonce) => BitConverter.ToString(nonce).ToLowerInvariant().Replace("-", "");

	public bool CheckAndRemove(byte[] nonce)
	{
		var name = getNonceName(nonce);
		try
		{
			Task.Run(() => blobStorage.DeleteAsync(BlobStorageFolders.Nonces, name)).GetAwaiter().GetResult();
			// Returns true whenever the delete completes without throwing; any exception is logged
			// and yields false.
			return true;
		}
		catch (Exception ex)
		{
			logger.LogError(ex, "Could not delete nonce {Nonce}", name);
		}

		return false;
	}

	public void Store(byte[] nonce)
	{
		var name = getNonceName(nonce);
		Task.Run(() => blobStorage.PutAsync(BlobStorageFolders.Nonces, name, nonce)).GetAwaiter().GetResult();
	}
}
