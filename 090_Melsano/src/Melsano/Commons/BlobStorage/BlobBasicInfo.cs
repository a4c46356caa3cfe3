/*
 * Immutable record of a blob's folder, name and byte length, set once by the constructor and
 * exposed read-only.
 */
namespace Melsano.Commons.BlobStorage
{
    public class BlobBasicInfo
    {
        public string Folder { get; private set; }
        public string Name { get; private set; }
        public long Length { get; private set; }

        public BlobBasicInfo(string folder, string name, long length)
        {
            this.Folder = folder;
            this.Name = name;
            this.Length = length;
        }
    }
}
