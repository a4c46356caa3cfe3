namespace Melsano.Commons.TrustArbitrator.BlobStorage
{
    /// <summary>
    /// Represents the options to configure the Blobstorage TrustArbitrator Service
    /// </summary>
    public class BlobStorageTrustArbitratorOptions
    {
        /// <summary>
        /// Gets or sets the blob name
        /// </summary>
        public string BlobName { get; set; } 

        /// <summary>
        /// Gets or sets the blob folder name
        /// </summary>
        public string BlobFolderName { get; set; } = "trustarbitrators";
    }
}
