/*
 * Synchronous nonce store: Store records a nonce, CheckAndRemove tests and removes it.
 */
namespace Melsano.Pki.Stores {
	public interface INonceStore {
		void Store(byte[] nonce);
		bool CheckAndRemove(byte[] nonce);
	}
}
