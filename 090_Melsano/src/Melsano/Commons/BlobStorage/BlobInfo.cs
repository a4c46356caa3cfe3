/*
 * Extends the basic blob record with a checksum string, which the constructors take either as text
 * or as a digest byte array turned into a hex string by BlobUtil.
 */
using System;
using System.Text.RegularExpressions;

namespace Melsano.Commons.BlobStorage
{
    public class BlobInfo : BlobBasicInfo
    {
        /// <summary>
        /// Returns the checksum only when it is exactly 32 hex characters; null, empty or any other
        /// shape, such as a 40-character hex value, gives null.
        /// </summary>
        [Obsolete("Use `Checksum` property instead (and notice that it is not always a hex string of an MD5 digest)")]
        public string Digest => string.IsNullOrEmpty(this.Checksum) || !Regex.IsMatch(this.Checksum, "^[A-Fa-f0-9]{32}$")
                ? null
                : this.Checksum;
        public string Checksum { get; private set; }

        public BlobInfo(string folder, string name, long length, string checksum) : base(folder, name, length)
        {
            this.Checksum = checksum;
        }

        public BlobInfo(string folder, string name, long length, byte[] digest) : this(folder, name, length,
            BlobUtil.ConvertToHexString(digest))
        {
        }

        /// <summary>
        /// Both legacy constructors pass null for folder and name.
        /// </summary>
        [Obsolete("Use a constructor with the parameter 'name' instead")]
        public BlobInfo(long length, string checksum) : this(null, null, length,
            checksum)
        {
        }

        [Obsolete("Use a constructor with the parameter 'name' instead")]
        public BlobInfo(long length, byte[] digest) : this(null, null, length, BlobUtil.ConvertToHexString(digest))
        {
        }
    }
}
