/*
 * Page orientation choice; Auto is 0, so it is the default value.
 */
namespace Melsano.Pki.Pades {
	public enum PageOrientations {
		Auto = 0,
		Portrait = 1,
		Landscape = 2
	}
}
