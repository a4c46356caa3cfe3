namespace Melsano.Commons.BlobStorage
{
    public class FileSystemBlobStorageOptions
    {
        /// <summary>
        /// Root directory of the storage; each folder is a sub-directory.
        /// </summary>
        public string Path { get; set; }
    }
}
