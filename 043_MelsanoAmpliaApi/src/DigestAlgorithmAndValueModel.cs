/*
 * Pairs a digest's bytes with the algorithm that produced them.
 */
namespace Melsano.Amplia.Api
{
    public class DigestAlgorithmAndValueModel
    {
        public DigestAlgorithms Algorithm { get; set; }
        public byte[] Value { get; set; }
    }
}
