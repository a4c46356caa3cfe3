using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Melsano.Pki.Util.Licensing {
	internal class LicenseManager {

		private static readonly TimeSpan checkInterval = TimeSpan.FromMinutes(1);
		private static readonly TimeSpan revocationCheckMaxRetryInterval = TimeSpan.FromMinutes(5);
		private static readonly TimeSpan licenseIsRevokedMaxAge = TimeSpan.FromMinutes(5);

		private static readonly object sync = new object();
		private static bool isValid = false;
		private static List<Guid> revokedLicenseIds = new List<Guid>();
		private static License readLicense = null;
		private static bool permanentlySetLicense = false;
		private static string restrictedProductName = null;

		internal static License ValidatedLicense = null;

		private readonly static DateTimeOffset ETERNITY = new DateTimeOffset(BitConverter.ToInt64(Convert.FromBase64String("AIDqFSJZ+AgA"), 0), TimeSpan.Zero);

		/// <summary>
		/// The static constructor starts the background loop once per AppDomain, on first use of
		/// the class.
		/// </summary>
		static LicenseManager() {

			// Every `checkInterval`, it checks the license aagain, in case it is a time-limited license that expires during program execution.
			Task.Factory.StartNew(resetValidationLoop, System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		/// <summary>
		/// Sets a license that may be restricted to the given product name.
		/// </summary>
		/// <param name="productName">The name of the product using the license.</param>
		/// <param name="license">A valid License object.</param>
		/// <param name="permanentlySet">Whether the license is set permanently.</param>
		public static void SetRestrictedLicense(string productName, License license, bool permanentlySet = false) {
			// Licenses with no product list ignore productName and leave any earlier
			// restrictedProductName unchanged.
			if (license.Version < 2 || !license.RestrictedToProducts.ListAny()) {
				SetLicense(license, permanentlySet);
				return;
			}

			restrictedProductName = productName;
			SetLicense(license, permanentlySet);
		}

		public static void ClearLicense() {
			ValidatedLicense = null;
			isValid = false;
		}

		/// <summary>
		/// Sets the given license after validating it. An exception is thrown in case the license is invalid.
		/// </summary>
		/// <param name="license">A valid License object.</param>
		public static void SetLicense(License license, bool permanentlySet = false) {
			string fail;
			if (!validateLicense(license, out fail, false)) {
				throw new LicenseException(fail);
			}

			// Stored for the last step of loadAndValidateLicense. Setting it does not clear
			// isValid, so an already valid license stays in use until the next reset.
			readLicense = license;
			permanentlySetLicense = permanentlySet;
		}

		/// <summary>
		/// Checks if the library is licensed.
		/// It'll check the license only if it hasn't checked keep checkInterval time seconds.
		/// </summary>
		public static void Check(Features neededFeatures) {
			Check();
			validateFeatures(neededFeatures);
		}

		/// <summary>
		/// Checks if the library is licensed.
		/// It'll check the license only if it hasn't checked keep checkInterval time seconds.
		/// </summary>
		public static void Check() {
			// Unlocked fast path. A stale true can be seen for a moment after the loop or the
			// revocation check clears it.
			if (isValid) {
				// Already licensed, get out fast.
				return;
			}

			lock (sync) {
				// Re-checked under the lock so only one thread reloads the license after
				// invalidation.
				if (!isValid) {
					string fail = null;
					try {
						isValid = loadAndValidateLicense(out fail);
					} catch (Exception ex) {
						Logger.Error(ex, "Error retrieving license info.");
						throw new LicenseException("Error retrieving license info.", ex);
					}

					if (!isValid) {
						Logger.Error("No valid license to use this library: ", fail);
						throw new LicenseException(fail);
					}
				}
			}

		}

		private static void validateFeatures(Features neededFeatures) {
			// Only version 3 licenses carry features. Older versions pass every feature check.
			// Requires Check to have set ValidatedLicense first.
			if (ValidatedLicense.Version > 2) {
				if ((ValidatedLicense.Features & neededFeatures) != neededFeatures) {
					var msg = string.Format("Your current license does not cover the following features: {0}. Please contact our sales department at sales@vendor.example, or visit our support site at support.vendor.example.", neededFeatures.ToString());
					Logger.Error("No valid license to use this library: ", msg);
					throw new LicenseException(msg);
				}
			}
		}

		private static string getAssemblyDirectoryPath() {

			string codeBase = Assembly.GetExecutingAssembly().CodeBase;
			// CodeBase is a URI; stripping the scheme leaves a local path that
			// Path.GetDirectoryName can use.
			if (codeBase.StartsWith("file:///", StringComparison.OrdinalIgnoreCase)) {
				codeBase = codeBase.Substring(8);
			}

			return Path.GetDirectoryName(codeBase);
		}

		/// <summary>
		/// Loads a license from the available sources and validates it.
		/// </summary>
		/// <param name="fail">If the license is not valid, describes the reason why it is invalid.</param>
		/// <returns>True if the license is valid, false otherwise.</returns>
		private static bool loadAndValidateLicense(out string fail) {

			// If no valid license is found, fail contains the reasons why.
			fail = null;

			// Sources are tried in a fixed order, and the first valid one wins: previous license,
			// Melsano.xml, the legacy file name, the PkiConfig path, the PkiConfig binary, then
			// the one given to SetLicense. Each failure is recorded and joined with "; ".
			var fails = new List<string>();

			try {
				if (ValidatedLicense != null) {
					// The previous license skips the product, signature and version checks. Only
					// revocation and the date checks run again.
					if (!validateLicense(ValidatedLicense, out fail, true)) {
						fails.Add(string.Format(@"Previous license {0}", fail));
					} else {
						return true;
					}
				}
			} catch (Exception ex) {
				Logger.Error(ex, "Error loading license from previous license.");
				fails.Add(string.Format(@"Previous license failed with an unexpected error: {0}", ex.Message));
			}

			try {

				var licenseFilePath = Path.Combine(getAssemblyDirectoryPath(), "Melsano.xml");
				if (!File.Exists(licenseFilePath)) {
					fails.Add(string.Format(@"File Melsano.xml not found in {0}", licenseFilePath));
				} else {
					var license = License.DecodeXml(File.ReadAllBytes(licenseFilePath));
					if (!validateLicense(license, out fail, false)) {
						fails.Add(string.Format(@"File {0} is not valid: {1}", licenseFilePath, fail));
					} else {
						setValidatedLicense(license);
						return true;
					}
				}
			} catch (Exception ex) {
				Logger.Error(ex, "Error loading license Melsano.xml.");
				fails.Add(string.Format(@"Loading license from Melsano.xml failed with an unexpected error: {0}", ex.Message));
			}
		

		try {
				var licenseOldFilePath = Path.Combine(getAssemblyDirectoryPath(), "Melsano.Pki.License.xml");
				if (File.Exists(licenseOldFilePath)) {
					var license = License.DecodeXml(File.ReadAllBytes(licenseOldFilePath));
					// Licenses in the legacy file issued on or after this date are rejected here
					// and are never validated.
					if (license.IssueDate >= new DateTimeOffset(2015, 8, 14, 0, 0, 0, TimeSpan.Zero)) {
						fails.Add(@"File Melsano.Pki.License.xml is for newer verison of the library (not compatible). Rename file to Melsano.xml to use it with the .NET Framework Class Library.");
					}
					else if (!validateLicense(license, out fail, false)) {
						fails.Add(string.Format(@"File {0} is not valid: {1}", licenseOldFilePath, fail));
					} else {
						setValidatedLicense(license);
						return true;
					}
				}
			} catch (Exception ex) {
				Logger.Error(ex, "Error loading license Melsano.xml.");
				fails.Add(string.Format(@"Loading license from Melsano.xml failed with an unexpected error: {0}", ex.Message));
			}

			try {
				if (string.IsNullOrEmpty(PkiConfig.LicensePath)) {
					fails.Add(@"No binary license in PkiConfig.xml");
				}
				else {
					var fileInfo = new FileInfo(PkiConfig.LicensePath);
					if (!fileInfo.Exists) {
						fails.Add(string.Format(@"LicensePath exists but does not point to a valid file: {0}", PkiConfig.LicensePath));
					}
					else if (!fileInfo.Extension.Equals(".xml", StringComparison.OrdinalIgnoreCase)) {
						fails.Add(@"File exists in LicensePath specified but must have an XML extension (.xml)");
					}
					else {
						var license = License.DecodeXml(File.ReadAllBytes(fileInfo.FullName));
						if (!validateLicense(license, out fail, false)) {
							fails.Add(string.Format(@"File {0} is not valid: {1}", PkiConfig.LicensePath, fail));
						} else {
							setValidatedLicense(license);
							return true;
						}
					}
				}
			} catch (Exception ex) {
				Logger.Error(ex, "Error loading license from file specified in PkiConfig.xml.");
				fails.Add(string.Format(@"Loading license from file specified in PkiConfig.xml failed with an unexpected error: {0}", ex.Message));
			}

			try {
				if (PkiConfig.BinaryLicense == null) {
					fails.Add(@"No binary license in PkiConfig.xml");
				}
				else {
					var license = License.DecodeBinary(PkiConfig.BinaryLicense);
					if (!validateLicense(license, out fail, false)) {
						fails.Add(string.Format(@"Binary license in PkiConfig.xml is not valid: {0}", fail));
					} else {
						setValidatedLicense(license);
						return true;
					}
				}
			} catch (Exception ex) {
				Logger.Error(ex, "Error loading license from PkiConfig.xml.");
				fails.Add(string.Format(@"Loading license from PkiConfig.xml failed with an unexpected error: {0}", ex.Message));
			}


			try {
				if (readLicense == null) {
					fails.Add(@"No license in License.xml");
				}
				else if (!validateLicense(readLicense, out fail, false)) {
					fails.Add(string.Format(@"License.xml is not valid: {0}", fail));
				}
				else {
					setValidatedLicense(readLicense);
					return true;
				}
			} catch (Exception ex) {
				Logger.Error(ex, "Error loading license from License.xml.");
				fails.Add(string.Format(@"Loading license from License.xml failed with an unexpected error: {0}", ex.Message));
			}

			// No valid license has been found.
			fail = string.Join("; ", fails);
			return false;
		}

		private static void setValidatedLicense(License license) {
			LicenseManager.ValidatedLicense = license;

			// Licenses set permanently never start an online revocation check.
			if (!permanentlySetLicense) {
				startLicenseRevocationCheck(license);
			}
		}

		/// <summary>
		/// Validates the license.
		/// </summary>
		/// <param name="license">The license object.</param>
		/// <param name="fail">If the license is not valid, describes the reason why it is invalid.</param>
		/// <returns>True if the license is valid, false otherwise.</returns>
		private static bool validateLicense(License license, out string fail, bool isPreviousLicense = false) {

			// The full check runs only for newly loaded licenses. Version limits are exclusive: a
			// running assembly version equal to VersionNumberLimit fails.
			if (!isPreviousLicense) {
				if (license.RestrictedToProducts.ListAny()) {
					// Product names are compared case-insensitively. A restricted license fails
					// when no product name was given.
					if (restrictedProductName == null || !license.RestrictedToProducts.Exists(p => p.Equals(restrictedProductName, StringComparison.OrdinalIgnoreCase))) {
						fail = @"Not licensed for this product. Licensed products: " + String.Join(", ", license.RestrictedToProducts);
						return false;
					}
				}

				if (!license.VerifySignature()) {
					fail = "Bad license signature";
					return false;
				}

				if ((license.VersionNumberLimit != null) && (Assembly.GetExecutingAssembly().GetName().Version >= license.VersionNumberLimit)) {
					fail = string.Format(@"License restricted to versions up to {0}", license.VersionNumberLimit);
					return false;
				}
			}

			lock (revokedLicenseIds) {
				if (revokedLicenseIds.Contains(license.Id)) {
					fail = "License has been revoked";
					return false;
				}
			}
			if (license.Expiration != null) {
				// Expiry is exclusive of the instant itself. A license is still valid at exactly
				// its Expiration.
				if (PkiTimeProvider.Now > license.Expiration) {
					fail = string.Format(@"Expired license ({0})", license.Expiration);
					return false;
				}
			}
			if (license.VersionReleaseDateLimit != null) {
				if (ETERNITY > license.VersionReleaseDateLimit) {
					fail = string.Format(@"License restricted to versions up to {0}", license.VersionReleaseDateLimit);
					return false;
				}
			}

			fail = null;
			return true;
		}

		/// <summary>
		/// This method keeps the "isValid" variable fresh. If a license has any time restriction, the license's status may
		/// change during execution (from valid to invalid, since validity is checked at the method's beginning.
		/// </summary>
		private static void resetValidationLoop() {
			// Runs forever on a long-running task. Every checkInterval it forces the next Check to
			// reload and revalidate, so expiry and revocation take effect within about a minute.
			while (true) {
				InternalUtil.WaitDelay(checkInterval);

				// Blow away license in memory, so next time it is checked again.
				lock (sync) {
					isValid = false;
				}
			}
		}

		#region License Revocation Check

		/// <summary>
		/// Starts a thread to check if the license has been revoked.
		/// </summary>
		private static void startLicenseRevocationCheck(License license) {

			// Spawn another thread so as not to hold up running of thread that called this method.
			Task.Factory.StartNew(() => checkLicenseRevocationStatus(license.Id), System.Threading.CancellationToken.None, TaskCreationOptions.LongRunning, TaskScheduler.Default);
		}

		private static void checkLicenseRevocationStatus(Guid licenseId) {
			bool? status = null;
			int remainingRetries;
			// Up to 10 attempts, waiting revocationCheckMaxRetryInterval after each failure, so
			// giving up takes about 50 minutes. Despite its name, remainingRetries counts upward.
			for (remainingRetries = 0; !status.HasValue && remainingRetries < 10; remainingRetries++) {
				try {
					var client = new System.Net.WebClient();
					client.Headers.Add("User-Agent", "MelsanoPki");
					string url = "http://license.vendor.example/v1/";
					var statusBytes = client.DownloadData(new Uri(url + licenseId.ToString()));

					var licenseRevocationStatus = LicenseRevocationStatusResponse.Decode(statusBytes);
					if (!licenseRevocationStatus.VerifySignature()) {
						throw new Exception("Bad signature on revocation status");
					} else if (!licenseRevocationStatus.LicenseId.Equals(licenseId)) {
						throw new Exception("Wrong license ID in revocation status");
					} else if (!licenseRevocationStatus.LicenseIsRevoked && PkiTimeProvider.Now > licenseRevocationStatus.IssueDate + licenseIsRevokedMaxAge) {
						throw new Exception("Revocation status is too old");
					}
					status = licenseRevocationStatus.LicenseIsRevoked;
				} catch (Exception ex) {
					Logger.Info(ex, "Error checking revocation status for license {0}", licenseId);
				}
				if (!status.HasValue) {
					InternalUtil.WaitDelay(revocationCheckMaxRetryInterval);
				}
			}

			// When every attempt fails, status stays null, which counts as not revoked, and the
			// license stays usable.
			if (status.GetValueOrDefault()) {
				lock (revokedLicenseIds) {
					revokedLicenseIds.Add(licenseId);
				}

				// Necessary if SetLicense has already been called.
				lock (sync) {
					isValid = false;
				}
			}
		}
		#endregion

	}
}
