/*
 * Pairs a file with the digest algorithm and hash value used for signing it.
 */
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class FileToSign
    {
        public FileModel File { get; set; }
        public DigestAlgorithmAndValueModel Hash { get; set; }
    }
}
