/*
 * Pairs a digest algorithm name with the raw digest bytes.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public class DigestAlgorithmAndValueModel
    {
        public string Algorithm { get; set; }

        public byte[] Value { get; set; }
    }
}
