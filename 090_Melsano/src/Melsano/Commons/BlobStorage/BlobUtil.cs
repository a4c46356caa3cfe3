using System;
using System.Buffers.Text;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace Melsano.Commons.BlobStorage
{
    public static class BlobUtil
    {
        /// <summary>
        /// The storage key of a blob: the folder in lower case, a slash, and the name with slashes for
        /// back-slashes. The root folder (empty) adds no prefix.
        /// </summary>
        public static string FormatBlobName(string folder, string blobName)
        {
            var name = (blobName ?? string.Empty).Replace('\\', '/');
            return string.IsNullOrEmpty(folder) ? name : folder.ToLower() + "/" + name;
        }

        /// <summary>
        /// Reverts <see cref="FormatBlobName"/>: strips "folder/" from the start of a storage key.
        /// </summary>
        public static string RemoveFolderFromBlobName(string folder, string formattedBlobName)
        {
            var prefix = FormatBlobName(folder, string.Empty);
            return formattedBlobName.StartsWith(prefix, StringComparison.Ordinal) ? formattedBlobName.Substring(prefix.Length) : formattedBlobName;
        }

        public static string ConvertToHexString(byte[] bytes) =>
            bytes == null ? null : Convert.ToHexString(bytes).ToLowerInvariant();

        public static string ConvertToBase64UrlString(byte[] bytes) => Base64Url.EncodeToString(bytes);

        public static byte[] ConvertFromBase64UrlString(string s) => Base64Url.DecodeFromChars(s);

        /// <summary>
        /// Copies source into dest and returns the hex digest (MD5) and length of what was copied.
        /// </summary>
        public static Task<BlobInfo> CopyToAndComputeDigestAsync(Stream source, Stream dest) =>
            CopyToAndComputeDigestAsync(source, dest, null, null, HashAlgorithmName.MD5);

        public static async Task<BlobInfo> CopyToAndComputeDigestAsync(Stream source, Stream dest, string folder, string blobName, HashAlgorithmName digestAlgorithm)
        {
            var (digest, length) = await source.CopyToAndComputeDigestAsync(dest, digestAlgorithm);
            return new BlobInfo(folder, blobName, length, digest);
        }

        /// <summary>
        /// Copies source into dest, hashing the bytes as they pass; returns the hex digest and the number of bytes written.
        /// </summary>
        public static async Task<(string Digest, long BytesWritten)> CopyToAndComputeDigestAsync(this Stream source, Stream dest, HashAlgorithmName digestAlgorithm)
        {
            using (var hash = IncrementalHash.CreateHash(digestAlgorithm))
            {
                var buffer = new byte[81920];
                long length = 0;
                int read;
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                {
                    hash.AppendData(buffer, 0, read);
                    await dest.WriteAsync(buffer, 0, read);
                    length += read;
                }
                return (ConvertToHexString(hash.GetHashAndReset()), length);
            }
        }
    }
}
