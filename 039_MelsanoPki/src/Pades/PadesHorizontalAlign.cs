/*
 * Two alignment enums with different numbering: Center is 2 here but 3 for text.
 */
#pragma warning disable 1591

namespace Melsano.Pki.Pades {
	public enum PadesHorizontalAlign {
		Left = 1,
		Center = 2,
		Right = 3
	}
}

namespace Melsano.Pki.Pades {
	public enum PadesTextHorizontalAlign {
		Left = 1,
		Right = 2,
		Center = 3
	}
}
