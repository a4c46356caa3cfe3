/*
 * Pairs a digest value with its algorithm given as a string.
 */
namespace Melsano.WebPki.CommonApi
{
    public class Digest
    {
        public string Algorithm { get; set; }

        public byte[] Value { get; set; }
    }
}
