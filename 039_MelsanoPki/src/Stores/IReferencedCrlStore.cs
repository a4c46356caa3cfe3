/*
 * Stores CRLs and fetches them back by their hash under a digest algorithm.
 */
namespace Melsano.Pki.Stores {
	public interface IReferencedCrlStore {
		Crl GetCrl(DigestAlgorithm hashAlgorithm, byte[] crlHash);
		void PutCrl(DigestAlgorithm hashAlgorithm, byte[] crl);
	}
}
