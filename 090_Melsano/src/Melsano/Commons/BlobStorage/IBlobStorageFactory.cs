namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Gives the blob storage of a named service (null: the default service).
    /// </summary>
    public interface IBlobStorageFactory
    {
        IBlobStorage GetBlobStorage(string name = null);
        IBlobStorage<TBlobStorageFolders> GetBlobStorage<TBlobStorageFolders>(string name = null);
    }
}
