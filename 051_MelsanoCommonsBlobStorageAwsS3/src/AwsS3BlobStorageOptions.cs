/*
 * Settings for one S3 provider: Endpoint or Region is required, Endpoint wins when both are set,
 * and credentials come from web identity, an instance profile role or an access key pair.
 */
namespace Melsano.Commons.BlobStorage.AwsS3
{
    public class AwsS3BlobStorageOptions
    {
        public string BucketName { get; set; }
        public string Region { get; set; }
        public string AccessKey { get; set; }
        public string SecretKey { get; set; }
        public string InstanceProfileRole { get; set; }
        public bool AssumeRoleWithWebIdentity { get; set; }
        public string Endpoint { get; set; }
        public bool? ForcePathStyle { get; set; }
        public bool? LogResponse { get; set; }
        public bool? LogMetrics { get; set; }
        public bool EnableSdkLogging { get; set; }
    }
}
