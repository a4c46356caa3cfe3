using System;
using System.IO;
using System.Threading.Tasks;

namespace Melsano.Commons.BlobStorage;

/// <summary>
/// Blobs keyed by an entity id (the blob name is the Guid's default string form): the calls the
/// engine's EngineBlobStorageExtensions does not cover.
/// </summary>
public static class BlobStorageExtensions
{
	public static Task<Stream> OpenReadIfExistsAsync<TFolders>(this IBlobStorage<TFolders> blobStorage, TFolders folder, Guid id) => blobStorage.OpenReadIfExistsAsync(folder, id.ToString());

	public static Task MoveAsync<TFolders>(this IBlobStorage<TFolders> blobStorage, TFolders sourceFolder, Guid sourceId, TFolders destFolder, Guid destId) => blobStorage.MoveAsync(sourceFolder, sourceId.ToString(), destFolder, destId.ToString());

	public static Task DeleteAsync<TFolders>(this IBlobStorage<TFolders> blobStorage, TFolders folder, Guid id) => blobStorage.DeleteAsync(folder, id.ToString());

	public static Task<bool> ExistsAsync<TFolders>(this IBlobStorage<TFolders> blobStorage, TFolders folder, Guid id) => blobStorage.ExistsAsync(folder, id.ToString());
}
