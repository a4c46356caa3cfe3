#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Zero means the visual is placed on an existing page.
	/// </summary>
	public enum PadesVisualPosition {
		Footnote = 0,
		NewPage = 1,
		/// <summary>
		/// Name used by other versions of the library for a footnote on the last page.
		/// </summary>
		LastPage = 2
	}
}
