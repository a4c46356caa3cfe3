namespace Melsano.Commons.BlobStorage.Gcp
{
    /// <summary>
    /// Service-account settings; the key fields are read again on every token request and client
    /// creation.
    /// </summary>
    public class GcpBlobStorageOptions
    {
        public string BucketName {get;set;}        
        public string ProjectId {get;set;}        
        public string PrivateKeyId {get;set;}        
        public string PrivateKey {get;set;}        
        public string ClientEmail {get;set;}        
        /// <summary>
        /// Storage and token endpoints; empty means Google's. A setting points them at a local server.
        /// </summary>
        public string StorageApiUrl {get;set;}
        public string TokenServerUrl {get;set;}
    }
}
