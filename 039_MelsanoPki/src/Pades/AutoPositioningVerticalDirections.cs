/*
 * Vertical order in which auto-positioned items are laid out.
 */
namespace Melsano.Pki.Pades {
	public enum AutoPositioningVerticalDirections {
		TopDown,
		BottomUp
	}
}
