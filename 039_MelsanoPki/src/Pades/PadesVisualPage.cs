/*
 * Negative page markers that select the first or last page, not an index.
 */
#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	public enum PadesVisualPage {
		FirstPage = -1,
		LastPage = -2
	}
}
