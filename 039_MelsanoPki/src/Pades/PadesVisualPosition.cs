#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	/// <summary>
	/// Zero means the visual is placed on an existing page.
	/// </summary>
	public enum PadesVisualPosition {
		Footnote = 0,
		NewPage = 1
	}
}
