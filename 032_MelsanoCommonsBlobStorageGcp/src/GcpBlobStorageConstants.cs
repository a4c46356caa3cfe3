/*
 * Holds constants shared by the GCP provider: the bearer authorization scheme, the default storage
 * API base address and the OAuth scope requested for access tokens.
 */
namespace Melsano.Commons.BlobStorage.Gcp
{
    public static class GcpBlobStorageConstants
    {
        public static readonly string BearerScheme = "Bearer";
        public static readonly string StorageApiUrl = "https://storage.googleapis.com";
        public static readonly string AccessTokenScope = "https://www.googleapis.com/auth/cloud-platform";
    }
}
