/*
 * Factory returning a PDF handler; warning 1591 (missing XML docs) is silenced.
 */
#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	public interface IPdfHandlerFactory {
		IPdfHandler GetHandler();
	}	
}
