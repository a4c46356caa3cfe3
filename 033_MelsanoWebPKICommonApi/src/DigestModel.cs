/*
 * A digest value with its algorithm given by both OID and name.
 */
namespace Melsano.WebPki.CommonApi
{
    public class DigestModel
    {
        public byte[] DigestValue { get; set; }

        public string DigestAlgorithmOid { get; set; }

        public string DigestAlgorithmName { get; set; }
    }
}
