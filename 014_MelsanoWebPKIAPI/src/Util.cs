namespace Melsano.WebPKI.API {
	using System;
	using System.Linq;
	using System.IO;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using System.Text;
	using System.Threading;
	using System.Security.Cryptography;
	using System.Windows;

	using Melsano.WebPki.CommonApi;
	using Melsano.Pki;

	/// <summary>
	/// Set of utilitary methods
	/// </summary>
	public static class Util {		

		private static string logFilePath = null;

		/// <summary>
		/// Log a message to the log file
		/// </summary>
		/// <param name="message">Message to log</param>
		/// <param name="args">Parameters</param>
		public static void Log(string message, params object[] args) {
			try {
				// The log directory is created before appending, because AppendAllText does not
				// create missing folders.
				initializeLogFile();

				string formattedMessage;
				try {
					// A message with stray braces, such as "{x}", makes Format throw; the raw text
					// is logged instead.
					formattedMessage = string.Format(message, args);
				} catch {
					formattedMessage = message;
				}

				// Any I/O failure is swallowed so that logging can never break the caller.
				File.AppendAllText(Config.LogFilePath, string.Format("{0}: {1}\r\n", DateTime.Now, formattedMessage));
			} catch {
				// Never fails
			}
		}

		/// <summary>
		/// Write a message to Log File (if trace is enabled)
		/// </summary>
		/// <param name="message">Message to write</param>
		/// <param name="args">Parameters</param>
		public static void Trace(string message, params object[] args) {
			try {
				if (Config.Trace) {
					Util.Log(message, args);
				}
			} catch {
				// Never fails
			}
		}

		/// <summary>
		/// Activates a Window forcing he application to Foreground
		/// </summary>
		/// <param name="window">Window to activate</param>
		public static void ActivateWindow(Window window) {
			window.Activate();
			// Switching Topmost on and off brings the window to the front without leaving it
			// always on top.
			window.Topmost = true;
			window.Topmost = false;
			window.Focus();
		}

		private static void initializeLogFile() {
			// The directory check runs again only when the configured log path changes.
			if (Config.LogFilePath == logFilePath) {
				// No need to do anything
				return;
			}

			var di = new FileInfo(Config.LogFilePath);
			if (!di.Directory.Exists) {
				di.Directory.Create();
			}

			logFilePath = Config.LogFilePath;
		}

		/// <summary>
		/// Runs an action in a Single Thread Apartment
		/// </summary>
		/// <param name="func">Action to run</param>
		public static void RunInStaThread(Action func) {
			// The caller blocks on Join until the action finishes on the STA thread, which WPF and
			// COM UI code require.
			var t = new Thread(new ThreadStart(func));
			t.SetApartmentState(ApartmentState.STA);
			t.Start();
			t.Join();
		}

		/// <summary>
		/// Gets the enconding from the request header
		/// </summary>
		/// <param name="requestHeader">Header from the request</param>
		/// <returns>Encoding from the request or UTF8 as default</returns>
		public static System.Text.Encoding GetEncoding(Dictionary<string, string> requestHeader) {
			if (requestHeader != null && requestHeader.Any()) {
				// Only hyphens are removed from the key here. With no Content-Type entry the value
				// is null, which falls back to UTF-8.
				return GetEncoding(requestHeader.FirstOrDefault(kv => kv.Key.Replace("-", string.Empty).Equals("contenttype", StringComparison.InvariantCultureIgnoreCase)).Value);
			}

			Util.Trace("Using default UTF-8 enconding");
			return System.Text.Encoding.UTF8;
		}

		/// <summary>
		/// Gets the enconding from the request header
		/// </summary>
		/// <param name="contentTypeHeader">Content-type from the request</param>
		/// <returns>Encoding from the request or UTF8 as default</returns>
		public static System.Text.Encoding GetEncoding(string contentTypeHeader) {
			if (!string.IsNullOrEmpty(contentTypeHeader)) {
				// For "text/html; charset=ISO-8859-1" the group captures "ISO-8859-1".
				var match = Regex.Match(contentTypeHeader, @"charset=([\w-]+)", RegexOptions.IgnoreCase);
				if (match.Success) {
					try {
						return System.Text.Encoding.GetEncoding(match.Groups[1].Value);
					} catch(Exception ex) {
						// An unknown charset name is reported to the caller and does not fall back
						// to UTF-8.
						throw new WebPkiException("Charset not supported: " + match.Groups[1].Value, ex, ErrorCodes.ContentTypeCharsetInvalid);
					}
				}
			}

			Util.Trace("Using default UTF-8 enconding");
			return System.Text.Encoding.UTF8;
		}

		/// <summary>
		/// Gets the default CspParameters for RSA keys.
		/// </summary>
		/// <param name="keyContainerName">Name of the key container</param>
		/// <returns>CspParameters with the RSA AES provider type, signature key and default flags.</returns>
		public static CspParameters GetDefaultRsaProvider(string keyContainerName) {
			return new CspParameters {
				KeyContainerName = keyContainerName,
				ProviderType = 24, // PROV_RSA_AES
				KeyNumber = (int)KeyNumber.Signature,
				Flags = CspProviderFlags.NoFlags
			};
		}

		/// <summary>
		/// Checks from the error code if its because the keyset is missing.
		/// </summary>
		/// <param name="ce">CryptographicException with the error</param>
		/// <returns>True if the keyset is missing</returns>
		public static bool IsNoKeyset(CryptographicException ce) {
			// The HRESULT is compared because CryptographicException carries the CAPI error only
			// as a code.
			var errorCode = System.Runtime.InteropServices.Marshal.GetHRForException(ce);
			return errorCode == NetCryptoErrors.NoKey || errorCode == NetCryptoErrors.BadKeyset;
		}

		/// <summary>
		/// Tests the current user keyset for the given CSP name
		/// </summary>
		/// <param name="keyContainerName">Key container name to test</param>
		/// <param name="key">The output resulting from the test (or the exception)</param>
		/// <returns>True if the key exists in set</returns>
		public static bool TryGetRsaCapiKey(string keyContainerName, out RSACryptoServiceProvider key) {
			key = null;
			try {
				var rsaParams = GetDefaultRsaProvider(keyContainerName);
				// UseExistingKey makes a missing container throw instead of silently creating a
				// new key.
				rsaParams.Flags = CspProviderFlags.UseExistingKey;
				key = new RSACryptoServiceProvider(rsaParams);
				return true;
			} catch(Exception ex) {
				// Any failure, not only a missing keyset, is logged and reported as "not found".
				Trace(string.Format("Key '{0}' does not exist in set: {1}", keyContainerName, ex));
			}
			return false;
		}


		/// <summary>
		/// Tries to get to get an RSA private key from the key container name
		/// </summary>
		/// <param name="keyContainerName">Key container name</param>
		/// <param name="privateKey">The RSA private key</param>
		/// <returns>True if the key exists</returns>
		public static bool TryGetRsaPrivateKey(string keyContainerName, out IPrivateKey privateKey) {
			privateKey = null;
			RSACryptoServiceProvider key = null;
			if (TryGetRsaCapiKey(keyContainerName, out key)) {
				// The private key is wrapped only after the container has opened successfully.
				privateKey = PrivateKey.GetInstance(key);
				return true;
			}
			return false;
		}
	}
}
