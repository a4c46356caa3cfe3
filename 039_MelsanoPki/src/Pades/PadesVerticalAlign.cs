/*
 * Vertical alignment numbered 1 to 3, from top to bottom.
 */
#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	public enum PadesVerticalAlign {
		Top = 1,
		Center = 2,
		Bottom = 3
	}
}
