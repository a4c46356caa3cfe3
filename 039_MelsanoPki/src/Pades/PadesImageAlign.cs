/*
 * Image alignment numbered unlike other align enums: Right is 0 and Left 2.
 */
#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	public enum PadesImageAlign {
		Right = 0,
		Center = 1,
		Left = 2
	}
}
