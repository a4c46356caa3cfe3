/*
 * Builds the HttpClient name for a service index, so index 3 gives "PSC:3".
 */
namespace Melsano.Pki.BrazilTrustServices {
	internal static class InternalUtil {

		public static string GetHttpClientName(int serviceIndex) {
			return $"PSC:{serviceIndex}";
		}

	}
}
