/*
 * Constants for the checksum length limit and the root folder name.
 */
namespace Melsano.Commons.BlobStorage
{
    public static class BlobStorageConstants
    {
        public const int ChecksumMaxLength = 40;
        public static readonly string RootFolder = string.Empty;
    }
}
