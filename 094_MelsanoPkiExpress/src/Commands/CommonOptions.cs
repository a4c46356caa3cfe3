using Melsano.PkiExpress.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.PkiExpress.Commands {

	/// <summary>
	/// Options accepted by every command. Property types must be bool, string, int or
	/// List&lt;string&gt;, as Run parses only those.
	/// </summary>
	public class CommonOptions {

		#region Instance properties

		/// <summary>
		/// Each entry has the form "id=path". Entries are parsed lazily by GetFileReference.
		/// </summary>
		[LongName("file-reference")]
		[ShortName("fr")]
		public List<string> FileReferences { get; set; } = new List<string>();

		/// <summary>
		/// Filled on the first lookup and then reused, so FileReferences changes made after that
		/// lookup are not seen.
		/// </summary>
		private Dictionary<string, string> parsedFileReferences;

		/// <summary>
		/// Whether to print results to stdout in JSON format
		/// </summary>
		[ShortName("js")]
		public bool Json { get; set; }

		/// <summary>
		/// Whether to print results to stdout in Base64 format
		/// </summary>
		[ShortName("b64")]
		public bool Base64 { get; set; }

		/// <summary>
		/// File where the output should be written
		/// </summary>
		[ShortName("o")]
		public string Output { get; set; }

		/// <summary>
		/// Minimum version required to successfully run this command
		/// </summary>
		[LongName("min-version")]
		[ShortName("mv")]
		public string MinVersion { get; set; }

		/// <summary>
		/// Whether to return the machine certificate store
		/// </summary>
		[ShortName("m")]
		public bool Machine { get; set; }

		/// <summary>
		/// Thumbprint of a certificate to be used for signing, in case there are multiple valid certificates
		/// to select from
		/// </summary>
		[ShortName("t")]
		public string Thumbprint { get; set; }

		/// <summary>
		/// The PKCS #12 file containing the certificate and private key
		/// </summary>
		[ShortName("p12")]
		public string Pkcs12 { get; set; }

		/// <summary>
		/// The password to access the PKCS #12 file
		/// </summary>
		[ShortName("pw")]
		public string Password { get; set; }

		/// <summary>
		/// Whether to return only cached responses, not attempting any online operation
		/// </summary>
		[ShortName("of")]
		public bool Offline { get; set; }

		/// <summary>
		/// Whether to trust the test certificate hierarchy
		/// </summary>
		[ShortName("tt")]
		[LongName("trust-test")]
		public bool TrustTest { get; set; }

		/// <summary>
		/// Whether to clear the trusted certificates database
		/// </summary>
		[ShortName("t0")]
		[LongName("trust-clear")]
		public bool TrustClear { get; set; }

		/// <summary>
		/// Whether to trust the operating system's certificate store
		/// </summary>
		[ShortName("ts")]
		[LongName("trust-system")]
		public bool TrustSystem { get; set; }

		/// <summary>
		/// Whether to trust the default Brazilian certificate store
		/// </summary>
		[ShortName("tb")]
		[LongName("trust-brazil")]
		public bool TrustBrazil { get; set; }

		/// <summary>
		/// Path to a PKCS #7 (roots-only) file containing the certificates to be trusted as roots
		/// </summary>
		[ShortName("tr")]
		[LongName("trust-root")]
		public string TrustRoot { get; set; }

		/// <summary>
		/// File where the validation policy is defined
		/// </summary>
		[ShortName("p")]
		[LongName("policy")]
		public string Policy { get; set; }

		/// <summary>
		/// URL of the Timestamp-Authority. If this parameter is supplied, other -tsa-x parameteres may also be used
		/// </summary>
		[ShortName("tsu")]
		[LongName("tsa-url")]
		public string TsaUrl { get; set; }
		
		/// <summary>
		/// If the Timestamp-Authority uses HTTPS, the custom thumbprint to accept it as valid
		/// </summary>
		[ShortName("tst")]
		[LongName("tsa-ssl-thumbprint")]
		public string TsaSSLThumbprint { get; set; }

		/// <summary>
		/// If the Timestamp-Authority uses HTTPS, this is the Basic Authentication user name and password, given as "username:password"
		/// </summary>
		[ShortName("tsba")]
		[LongName("tsa-basic-auth")]
		public string TsaBasicAuth { get; set; }

		/// <summary>
		/// If the Timestamp-Authority uses HTTPS, this is the custom authentication token
		/// </summary>
		[ShortName("tstk")]
		[LongName("tsa-token")]
		public string TsaToken { get; set; }

		/// <summary>
		/// Timeout in milliseconds to wait for a timestamp request to complete
		/// </summary>
		[ShortName("tsrt")]
		[LongName("ts-request-timeout")]
		public string TimestampRequestTimeout { get; set; }

		/// <summary>
		/// CultureInfo name to use when generating output
		/// </summary>
		[ShortName("ci")]
		public string Culture { get; set; }

		/// <summary>
		/// Time zone to use when generating output
		/// </summary>
		[LongName("timezone")]
		[ShortName("tz")]
		public string TimeZone { get; set; }

		/// <summary>
		/// Timeout to wait for CRL downloads
		/// </summary>
		[LongName("crl-timeout")]
		[ShortName("cdt")]
		public string CrlDownloadTimeout { get; set; }

		/// <summary>
		/// Timeout to wait for CA issuers downloads
		/// </summary>
		[LongName("ca-issuers-timeout")]
		[ShortName("cit")]
		public string CAIssuersDownloadTimeout { get; set; }
	 
		/* Obsolete properties kept for backwards compatibility */

		/// <summary>
		/// License file
		/// </summary>
		[ShortName("lf")]
		[LongName("license-file")]
		[Obsolete]
		public string LicenseFile { get; set; }

		/// <summary>
		/// License file contents
		/// </summary>
		[ShortName("lic")]
		[Obsolete]
		public string License { get; set; }
		
		/// <summary>
		/// Log file
		/// </summary>
		[LongName("log-file")]
		[Obsolete]
		[ShortName("log")]
		public string LogFile { get; set; }

		#endregion

		#region Others

		/// <summary>
		/// An unknown id throws UndefinedFileReference and lists the known ids. Malformed or
		/// duplicate entries throw BadSyntax on the first lookup.
		/// </summary>
		public string GetFileReference(string id) {
			if (parsedFileReferences == null) {
				parsedFileReferences = parseFileReferences(FileReferences);
			}
			string reference;
			if (!parsedFileReferences.TryGetValue(id, out reference)) {
				string knownIds = parsedFileReferences.Any()
					? "Known file references: " + string.Join(", ", parsedFileReferences.Keys)
					: "No file references were defined";
				throw new CommandException(
					"The id '" + id + "' does not refer to any file refererence given as argument. " + knownIds + ".",
					ReturnCodes.UndefinedFileReference);
			}
			return reference;
		}

		private static Dictionary<string, string> parseFileReferences(List<string> fileReferences) {
			Dictionary<string, string> dict = new Dictionary<string, string>();
			foreach (string arg in fileReferences) {
				// Only the first "=" separates id from path, so "a=b=c" maps "a" to "b=c". An
				// empty id or empty path is accepted.
				int separator = arg.IndexOf('=');
				if (separator < 0) {
					throw new CommandException(
						"Badly formed --file-reference argument : '" + arg + "'. Should be 'id=path-to-file'.",
						ReturnCodes.BadSyntax);
				}
				string id = arg.Substring(0, separator);
				string path = arg.Substring(separator + 1);
				// Ids are compared case-sensitively, so "A" and "a" are different ids.
				if (dict.ContainsKey(id)) {
					throw new CommandException(
						"Badly formed --file-reference argument : '" + id + "'. Duplicate id.",
						ReturnCodes.BadSyntax);
				}
				dict.Add(id, path);
			}
			return dict;
		}


		#endregion
	}
}
