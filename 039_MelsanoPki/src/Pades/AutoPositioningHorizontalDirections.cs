/*
 * Horizontal order in which auto-positioned items are laid out.
 */
namespace Melsano.Pki.Pades {
	public enum AutoPositioningHorizontalDirections {
		LeftToRight,
		RightToLeft
	}
}
