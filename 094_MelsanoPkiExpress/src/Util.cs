using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Stores;
using Melsano.Pki.Xml;
using Melsano.PkiExpress.Commands;
using Melsano.WebPki.CommonApi;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Melsano.PkiExpress {

	/// <summary>
	/// Helpers shared by the commands: files, certificates and keys, trust, policies, timestamps
	/// and output. Written from the commands that call it.
	/// </summary>
	internal static partial class Util {

		/// <summary>
		/// Encoding of the PEM files the program reads and writes (activation files).
		/// </summary>
		public static readonly Encoding PemFileEncoding = new UTF8Encoding(false);

		#region Versions

		public static Version GetAssemblyVersion(Assembly assembly) {
			return assembly.GetName().Version;
		}

		public static string GetAssemblyVersionString(Assembly assembly) {
			return GetVersionString(GetAssemblyVersion(assembly));
		}

		/// <summary>
		/// Drops trailing zero parts, keeping major.minor: 1.2.0.0 gives "1.2", 1.2.3.0 gives "1.2.3".
		/// </summary>
		public static string GetVersionString(Version version) {
			if (version.Revision > 0) return version.ToString(4);
			if (version.Build > 0) return version.ToString(3);
			return version.ToString(2);
		}

		#endregion

		#region Files

		public static byte[] ReadFile(string path) {
			checkFileExists(path);
			return File.ReadAllBytes(path);
		}

		public static string ReadFileText(string path, Encoding encoding) {
			checkFileExists(path);
			return File.ReadAllText(path, encoding);
		}

		public static Stream OpenFileRead(string path) {
			checkFileExists(path);
			return File.OpenRead(path);
		}

		public static Stream OpenFileWrite(string path) {
			var dir = Path.GetDirectoryName(Path.GetFullPath(path));
			if (!Directory.Exists(dir)) {
				throw new CommandException("Directory not found: " + dir, ReturnCodes.DirectoryNotFound);
			}
			return File.Create(path);
		}

		private static void checkFileExists(string path) {
			if (!File.Exists(path)) {
				throw new CommandException("File not found: " + path, ReturnCodes.FileNotFound);
			}
		}

		#endregion

		#region Parsing

		/// <summary>
		/// string.Format as an extension: "{0} of {1}".Fill(a, b).
		/// </summary>
		public static string Fill(this string format, params object[] args) {
			return string.Format(format, args);
		}

		public static bool ListAny<T>(this List<T> source) {
			return af.O.Optimized.ListAny(source);
		}

		/// <summary>
		/// Accepts Base64 or hexadecimal (an even number of hex digits, with or without "0x").
		/// </summary>
		public static bool TryParseBinary(string s, out byte[] data) {
			data = null;
			if (string.IsNullOrEmpty(s)) {
				return false;
			}
			var hex = s.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? s.Substring(2) : s;
			if (hex.Length % 2 == 0 && hex.All(Uri.IsHexDigit)) {
				data = Convert.FromHexString(hex);
				return true;
			}
			try {
				data = Convert.FromBase64String(s);
				return true;
			} catch (FormatException) {
				return false;
			}
		}

		/// <summary>
		/// Accepts the algorithm's name ("SHA-256", "sha256") or OID.
		/// </summary>
		public static bool TryParseAlgorithm(string s, out DigestAlgorithm algorithm) {
			algorithm = new[] { DigestAlgorithm.MD5, DigestAlgorithm.SHA1, DigestAlgorithm.SHA256, DigestAlgorithm.SHA384, DigestAlgorithm.SHA512 }
				.FirstOrDefault(a => normalizeAlgorithmName(a.Name) == normalizeAlgorithmName(s) || a.Oid == s);
			return algorithm != null;
		}

		private static string normalizeAlgorithmName(string name) {
			return (name ?? "").Replace("-", "").ToUpperInvariant();
		}

		public static string ConvertToBase64UrlString(byte[] data) {
			return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
		}

		/// <summary>
		/// Whether the content is a CMS SignedData (DER or BER).
		/// </summary>
		public static bool IsCms(byte[] content) {
			try {
				var contentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(content));
				return contentInfo.ContentType.Equals(Org.BouncyCastle.Asn1.Cms.CmsObjectIdentifiers.SignedData);
			} catch {
				return false;
			}
		}

		#endregion

		#region Certificates

		/// <summary>
		/// Reads a certificate in DER or PEM form.
		/// </summary>
		public static PKCertificate ReadCertificateFile(string path) {
			var content = ReadFile(path);
			try {
				var text = Encoding.ASCII.GetString(content);
				if (text.Contains("-----BEGIN")) {
					content = PemConvert.FromString(text);
				}
				return PKCertificate.Decode(content);
			} catch (Exception ex) {
				throw new CommandException("Invalid certificate file: " + path, ReturnCodes.BadCertificate, ex);
			}
		}

		/// <summary>
		/// The certificates with key of the PKCS #12 file (-p12/-pw) or, on Windows, of the user's or
		/// machine's (-m) personal store.
		/// </summary>
		public static List<PKCertificateWithKey> GetStoreCertificates(CommonOptions options, out string issuersUrisFromPfx) {
			issuersUrisFromPfx = string.Empty;
			if (!string.IsNullOrEmpty(options.Pkcs12)) {
				Pkcs12CertificateStore store;
				try {
					store = Pkcs12CertificateStore.Load(ReadFile(options.Pkcs12), options.Password ?? string.Empty);
				} catch (CommandException) {
					throw;
				} catch (Exception ex) {
					throw new CommandException("Could not open the PKCS #12 file (wrong password?): " + options.Pkcs12, ReturnCodes.BadCertificate, ex);
				}
				return store.GetCertificatesWithKey();
			}
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) {
				throw new CommandException("There is no system certificate store on this platform: give the certificate with -p12 and -pw", ReturnCodes.NoCertsWithKey);
			}
			// The PKI library has no Windows key store binding: only certificates whose key can be
			// exported are usable from the system store.
			var result = new List<PKCertificateWithKey>();
			using (var store = new X509Store(StoreName.My, options.Machine ? StoreLocation.LocalMachine : StoreLocation.CurrentUser)) {
				store.Open(OpenFlags.ReadOnly);
				foreach (var cert in store.Certificates.Cast<X509Certificate2>().Where(c => c.HasPrivateKey)) {
					try {
						var pfx = cert.Export(X509ContentType.Pfx, "");
						result.AddRange(Pkcs12CertificateStore.Load(pfx, "").GetCertificatesWithKey());
					} catch (Exception) {
						// key not exportable: skipped
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The one certificate with key selected by the options; with several, the thumbprint (-t)
		/// picks one.
		/// </summary>
		public static PKCertificateWithKey GetCertificateWithKey(CommonOptions options) {
			string issuersUris;
			var certs = GetStoreCertificates(options, out issuersUris);
			if (!string.IsNullOrEmpty(options.Thumbprint)) {
				byte[] thumbprint;
				if (!TryParseBinary(options.Thumbprint, out thumbprint)) {
					throw new CommandException("Invalid thumbprint: " + options.Thumbprint, ReturnCodes.BadThumbprint);
				}
				var match = certs.FirstOrDefault(c => c.Certificate.ThumbprintSHA256.SequenceEqual(thumbprint) || c.Certificate.ThumbprintSHA1.SequenceEqual(thumbprint));
				if (match == null) {
					throw new CommandException("No certificate with key found with thumbprint " + options.Thumbprint, ReturnCodes.CertNotFound);
				}
				return match;
			}
			if (!certs.Any()) {
				throw new CommandException("No certificate with a private key was found", ReturnCodes.NoCertsWithKey);
			}
			if (certs.Count > 1) {
				throw new CommandException("More than one certificate with key was found: choose one with -t <thumbprint>", ReturnCodes.CertThumbNeeded);
			}
			return certs[0];
		}

		/// <summary>
		/// Lines of text describing a certificate.
		/// </summary>
		public static List<string> GetOutput(CertificateModel model) {
			var lines = new List<string> {
				"Subject:     " + model.SubjectName,
				"Issuer:      " + model.IssuerName,
				"Thumbprint:  " + (model.Thumbprint != null ? Convert.ToHexString(model.Thumbprint) : ""),
				"Valid from:  " + model.ValidityStart,
				"Valid until: " + model.ValidityEnd,
			};
			if (!string.IsNullOrEmpty(model.Email)) {
				lines.Add("Email:       " + model.Email);
			}
			if (model.PkiBrazil != null && !string.IsNullOrEmpty(model.PkiBrazil.CPF)) {
				lines.Add("CPF:         " + model.PkiBrazil.CPF);
			}
			if (model.PkiBrazil != null && !string.IsNullOrEmpty(model.PkiBrazil.CNPJ)) {
				lines.Add("CNPJ:        " + model.PkiBrazil.CNPJ);
			}
			return lines;
		}

		#endregion

		#region Trust, policies and timestamps

		/// <summary>
		/// Roots trusted as the options say (-tt, -ts, -tb, -tr); unless cleared (-t0), the ICP-Brasil
		/// roots are trusted by default.
		/// </summary>
		public static ITrustArbitrator GetTrustArbitrator(CommonOptions options) {
			var arbitrator = new LinkedTrustArbitrator();
			if (!options.TrustClear) {
				arbitrator.Add(TrustArbitrators.PkiBrazil);
			}
			if (options.TrustSystem) {
				arbitrator.Add(TrustArbitrators.Windows);
			}
			if (options.TrustBrazil && options.TrustClear) {
				arbitrator.Add(TrustArbitrators.PkiBrazil);
			}
			if (!string.IsNullOrEmpty(options.TrustRoot)) {
				var content = ReadFile(options.TrustRoot);
				try {
					arbitrator.Add(new TrustedRoots(Pkcs7CertificateStore.Decode(content).Certificates));
				} catch (Exception) {
					arbitrator.Add(new TrustedRoots(ReadCertificateFile(options.TrustRoot)));
				}
			}
			if (options.TrustTest) {
				logger.Warning("No test certificate hierarchy is known to this build; --trust-test adds no root");
			}
			return arbitrator;
		}

		private static readonly Serilog.ILogger logger = Serilog.Log.ForContext(typeof(Util));

		/// <summary>
		/// Policy names accepted by -p for CAdES: basic (default), cades-t, adrb, adrt.
		/// </summary>
		public static ICadesPolicyMapper GetCadesPolicy(string policy, bool offline, ITrustArbitrator arbitrator, out bool timestampRequired) {
			Func<CadesPolicySpec> factory;
			switch ((policy ?? "basic").ToLowerInvariant()) {
				case "basic": factory = () => CadesPolicySpec.GetCadesBes(arbitrator); timestampRequired = false; break;
				case "cades-t": factory = () => CadesPolicySpec.GetCadesT(arbitrator); timestampRequired = true; break;
				case "adrb": factory = () => CadesPolicySpec.PkiBrazil.GetAdrBasicaV23(); timestampRequired = false; break;
				case "adrt": factory = () => CadesPolicySpec.PkiBrazil.GetAdrTempoV23(); timestampRequired = true; break;
				default: throw new CommandException("Unknown CAdES policy: " + policy, ReturnCodes.BadPolicy);
			}
			return new CadesPolicyWrapper(factory) {
				OverrideTrustArbitrator = arbitrator,
				OverrideIncludeCrlsInSignedData = offline ? false : null,
			};
		}

		/// <summary>
		/// Policy names accepted by -p for XML: xmldsig (default), xades.
		/// </summary>
		public static IXmlPolicyMapper GetXmlPolicy(string policy, bool offline, ITrustArbitrator arbitrator, out bool timestampRequired) {
			timestampRequired = false;
			switch ((policy ?? "xmldsig").ToLowerInvariant()) {
				case "xmldsig": return XmlPoliciesForGeneration.GetXmlDSigBasic(arbitrator);
				case "xades": return XmlPoliciesForGeneration.GetXadesBasic(arbitrator);
				default: throw new CommandException("Unknown XML policy: " + policy, ReturnCodes.BadPolicy);
			}
		}

		public static void CadesTimestampPoliciesEditor(CadesPolicySpec policy, ITrustArbitrator arbitrator) {
			foreach (var tsPolicy in new[] { policy.SignatureTimestampPolicy, policy.CadesCTimestampPolicy, policy.PreviousArchiveTimestampPolicy, policy.CurrentArchiveTimestampPolicy }) {
				tsPolicy?.AddTrustArbitrator(arbitrator);
			}
		}

		/// <summary>
		/// Offline: the signer does not fetch revocation data.
		/// </summary>
		public static void SetOfflineValidation(CadesSigner signer) {
			signer.SetCertificateValidationConfigurator(offlineValidation);
		}

		public static void SetOfflineValidation(XmlSigner signer) {
			signer.SetCertificateValidationConfigurator(offlineValidation);
		}

		internal static void offlineValidation(CertificateValidationOptions options) {
			options.ValidateRevocationStatus = false;
		}

		/// <summary>
		/// Per-command timeouts (seconds) override the configured ones.
		/// </summary>
		public static void ConfigureTimeouts(CommonOptions options) {
			if (!string.IsNullOrEmpty(options.CrlDownloadTimeout)) {
				PkiConfig.CrlDownloadTimeout = parseTimeout(options.CrlDownloadTimeout, "--crl-timeout");
			}
			if (!string.IsNullOrEmpty(options.CAIssuersDownloadTimeout)) {
				PkiConfig.CAIssuersDownloadTimeout = parseTimeout(options.CAIssuersDownloadTimeout, "--ca-issuers-timeout");
			}
			if (!string.IsNullOrEmpty(options.TimestampRequestTimeout)) {
				PkiConfig.TimestampRequestTimeout = parseTimeout(options.TimestampRequestTimeout, "--ts-request-timeout");
			}
		}

		private static TimeSpan parseTimeout(string value, string option) {
			double seconds;
			if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds) || seconds <= 0) {
				throw new CommandException("Invalid timeout value for " + option + ": " + value, ReturnCodes.InvalidTimeoutValue);
			}
			return TimeSpan.FromSeconds(seconds);
		}

		#endregion
	}
}
