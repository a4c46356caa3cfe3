/*
 * Single method returning the encoded byte form of a SAN value.
 */
namespace Melsano.Pki.Issuer {
    public interface ISanEncoding {
        byte[] Encode();
    }
}
