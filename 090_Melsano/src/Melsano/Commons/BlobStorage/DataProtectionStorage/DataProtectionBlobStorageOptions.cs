namespace Melsano.Commons.BlobStorage.DataProtectionStorage
{
    public class DataProtectionBlobStorageOptions
    {
        /// <summary>
        /// The blob storage service holding the keys (null: the default service).
        /// </summary>
        public string BlobStorageName { get; set; }

        /// <summary>
        /// The folder of the key blobs, one XML blob per key.
        /// </summary>
        public string Folder { get; set; } = "DataProtectionKeys";
    }
}
