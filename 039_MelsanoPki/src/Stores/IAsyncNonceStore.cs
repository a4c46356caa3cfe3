/*
 * Asynchronous nonce store: StoreAsync records a nonce, CheckAndRemoveAsync reports its presence
 * and removes it; both accept cancellation.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Pki.Stores {
	public interface IAsyncNonceStore {
		Task StoreAsync(byte[] nonce, CancellationToken cancellationToken = default(CancellationToken));
		Task<bool> CheckAndRemoveAsync(byte[] nonce, CancellationToken cancellationToken = default(CancellationToken));
	}
}
