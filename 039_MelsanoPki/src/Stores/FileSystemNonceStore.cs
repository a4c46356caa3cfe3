using System.IO;
using System.Linq;

namespace Melsano.Pki.Stores
{
    /// <summary>
    /// An INonceStore implemented as a file system directory.
    /// </summary>
    public class FileSystemNonceStore : INonceStore
    {
        private string _basePath;

        /// <summary>
        /// Creates a new instance with the specified directory.
        /// </summary>
        /// <param name="basePath">directory to store the nonces</param>
        public FileSystemNonceStore(string basePath)
        {
            // The directory is created at construction, so later Store and CheckAndRemove calls
            // assume it exists.
            _basePath = basePath;

            if (!Directory.Exists(basePath))
            {
                Directory.CreateDirectory(basePath);
            }
        }


        /// <summary>
        /// Stores the specified nonce.
        /// </summary>
        /// <param name="nonce">nonce to store</param>
        public void Store(byte[] nonce)
        {
            // The nonce is kept only as the file name; the file content is always empty.
            File.WriteAllText(getNoncePath(nonce), string.Empty);
        }


        /// <summary>
        /// Checks if the specified nonce exists in the store and removes it.
        /// </summary>
        /// <param name="nonce">nonce to check and remove from the store</param>
        /// <returns>true if the item was found in the store, false otherwise</returns>
        public bool CheckAndRemove(byte[] nonce)
        {
            // The nonce is single-use: a successful check deletes the file, so a second check of
            // the same nonce returns false.
            var noncePath = getNoncePath(nonce);
            if (File.Exists(noncePath))
            {
                File.Delete(noncePath);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Each byte becomes two lowercase hex digits, e.g. {0x0A, 0xFF} gives "0aff". An empty
        /// array maps to the base directory itself.
        /// </summary>
        private string getNoncePath(byte[] index)
        {
            var filename = string.Join(string.Empty, index.Select(x => x.ToString("x2")));
            return Path.Combine(_basePath, filename);
        }
    }
}
