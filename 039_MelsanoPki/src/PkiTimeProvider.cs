/*
 * Gives the library's current time, using a configured provider when one is set.
 */
using System;

namespace Melsano.Pki {
	internal static class PkiTimeProvider {
		/// <summary>
		/// Falls back to the system clock when PkiConfig.TimeProvider is null.
		/// </summary>
		public static DateTimeOffset Now => PkiConfig.TimeProvider?.Now ?? DateTimeOffset.Now;
	}
}
