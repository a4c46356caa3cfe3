using System.IO;
using System.Linq;

namespace Melsano.Pki.Stores
{
    /// <summary>
    /// A stateless store for binary content implemented as a file system
    /// directory.
    /// </summary>
    public class FileSystemSimpleStore : ISimpleStore
    {
        private string _basePath;

        /// <summary>
        /// Creates a new instance with the specified directory.
        /// </summary>
        /// <param name="basePath">directory to store the content</param>
        public FileSystemSimpleStore(string basePath)
        {
            // The directory is created if needed, so Get and Put can read and write without
            // checking for it.
            if (!Directory.Exists(basePath))
            {
                Directory.CreateDirectory(basePath);
            }
            _basePath = basePath;
        }


        /// <summary>
        /// Gets the blob with the given index. Returns null if the index is not
        /// present in the store.
        /// </summary>
        /// <param name="index">index of the blob to retrieve</param>
        /// <returns>blob, if present in the store, or null if not</returns>
        public byte[] Get(byte[] index)
        {
            // A missing file is a normal miss and returns null, not an exception.
            var filePath = getFilePath(index);
            if (!File.Exists(filePath))
            {
                return null;
            }
            return File.ReadAllBytes(filePath);
        }


        /// <summary>
        /// Puts the blob with the given index. Overwrites any existing blob with
        /// the same index, if any.
        /// </summary>
        /// <param name="index">blob index</param>
        /// <param name="content">blob content</param>
        public void Put(byte[] index, byte[] content)
        {
            // Writing to an existing index replaces the whole file, so the last Put wins.
            File.WriteAllBytes(getFilePath(index), content);
        }
        

        /// <summary>
        /// The file name is the index in lowercase hex, two characters per byte; e.g. {0x01, 0x2B}
        /// gives "012b".
        /// </summary>
        private string getFilePath(byte[] index)
        {
            var filename = string.Join(string.Empty, index.Select(x => x.ToString("x2")));
            return Path.Combine(_basePath, filename);
        }
    }
}
