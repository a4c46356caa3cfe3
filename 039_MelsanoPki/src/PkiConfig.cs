using System;
using System.IO;
using System.Net;
using Melsano.Pki.Util.Licensing;

namespace Melsano.Pki {
	/// <summary>
	/// Global settings of the library: licence, logging, proxy, time, timeouts and caches.
	/// </summary>
	public static class PkiConfig {

		/// <summary>
		/// Path of an XML licence file, read by the licence check when no other licence is valid.
		/// </summary>
		public static string LicensePath { get; set; }

		/// <summary>
		/// A binary licence, read by the licence check when no other licence is valid.
		/// </summary>
		public static byte[] BinaryLicense { get; set; }

		/// <summary>
		/// Loads a binary licence. The licence is validated at once (signature, product, version,
		/// expiry); an invalid licence throws <see cref="LicenseException"/>.
		/// </summary>
		public static void LoadLicense(byte[] licenseContent) {
			LicenseManager.SetLicense(License.DecodeBinary(licenseContent));
		}

		/// <summary>
		/// Loads a binary licence that may be restricted to the given product. With
		/// bypassRevocationCheck the licence is set permanently and no online revocation check is
		/// started. An invalid licence throws <see cref="LicenseException"/>.
		/// </summary>
		public static void LoadRestrictedLicense(string productName, byte[] licenseContent, bool bypassRevocationCheck = false) {
			LicenseManager.SetRestrictedLicense(productName, License.DecodeBinary(licenseContent), bypassRevocationCheck);
		}

		public static ILogger Logger { get; set; }

		public static IWebProxy WebProxy { get; set; }

		/// <summary>
		/// When set, dates in messages are shown in this time zone.
		/// </summary>
		public static TimeZoneInfo TimeZoneInfo { get; set; }

		/// <summary>
		/// When set, the library takes the current time from it.
		/// </summary>
		public static IPkiTimeProvider TimeProvider { get; set; }

		public static string TempPath { get; set; } = Path.GetTempPath();

		public static bool ReverseX509Names { get; set; }

		public static bool LappEnabled { get; set; } = true;

		public static bool PrioritizeOcsp { get; set; }

		public static bool PreemptiveCrlDownload { get; set; }

		public static bool PdfUseLastDuplicatedSignatureField { get; set; }

		public static double DefaultPadesVisualLineSpacing { get; set; } = 1.0;

		public static TimeSpan OcspDateTimeThreshold { get; set; } = TimeSpan.FromMinutes(5);

		public static TimeSpan PreemptiveDownloadMaxDelay { get; set; } = TimeSpan.FromMinutes(5);

		public static TimeSpan SignatureFinisherRetryTimeout { get; set; } = TimeSpan.FromMinutes(1);

		public static TimeSpan CrlDownloadTimeout { get; set; } = TimeSpan.FromSeconds(30);

		public static TimeSpan CAIssuersDownloadTimeout { get; set; } = TimeSpan.FromSeconds(30);

		public static TimeSpan TimestampRequestTimeout { get; set; } = TimeSpan.FromSeconds(30);

		public static TimeSpan TslDownloadTimeout { get; set; } = TimeSpan.FromSeconds(30);

		public static TimeSpan UserAuthenticationTimeout { get; set; } = TimeSpan.FromMinutes(5);
	}
}
