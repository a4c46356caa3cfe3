/*
 * Error code strings from AmazonS3Exception.ErrorCode that the provider maps to its own blob
 * exceptions.
 */
namespace Melsano.Commons.BlobStorage.AwsS3
{
    internal static class AwsS3ErrorCodes
    {
        public const string NoSuchKey = "NoSuchKey";
        public const string NoSuchUpload = "NoSuchUpload";
        public const string BadDigest = "BadDigest";
        public const string NotFound = "NotFound";
    }
}
