/*
 * Wraps a decoded result with optional signature data; IsSigned is true exactly when Signature was
 * set.
 */
using Melsano.SerproClient.Api;

namespace Melsano.SerproClient
{
    public class SerproResponse<T>
    {
        public T Result { get; set; }
        public SignatureInfo Signature { get; set; }
        public bool IsSigned => Signature != null;
    }
}
