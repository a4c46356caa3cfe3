/*
 * Holds the shared texts for command help and output: the program name, a separator line, a format
 * string for digests and the option blocks that commands add to their usage lines. Each option
 * block uses "\n" line breaks with the option names laid out in aligned columns.
 */
namespace Melsano.PkiExpress {
	/// <summary>
	/// Texts shared by the commands' help and output.
	/// </summary>
	internal static class Constants {

		/// <summary>
		/// The program's command name.
		/// </summary>
		public const string CmdName = "pkie";

		public const string HorizontalLine = "----------------------------------------";

		/// <summary>
		/// Format of a digest: {0} algorithm, {1} hexadecimal value.
		/// </summary>
		public const string FormattedHexValue = "{0} {1}";

		/// <summary>
		/// The certificate file extensions accepted, written as one group for the help text.
		/// </summary>
		public const string CertTypes = "(.cer|.crt|.der|.pem)";

		public const string CertStoreOptions =
			"Certificate store options:\n" +
			"  -p12 <file>, --pkcs12 <file>    PKCS #12 (.pfx/.p12) file with the certificate and key\n" +
			"  -pw <password>, --password      Password of the PKCS #12 file\n" +
			"  -m, --machine                   Use the machine's store instead of the user's (Windows)";

		/// <summary>
		/// This extends CertStoreOptions when the constants are compiled, so any change to the base
		/// block also appears here.
		/// </summary>
		public const string CertStoreOptionsWithThumb = CertStoreOptions + "\n" +
			"  -t <thumbprint>, --thumbprint   Thumbprint (SHA-1 or SHA-256, hexadecimal) of the certificate\n" +
			"                                  to use when the store holds more than one";

		public const string TsaOptions =
			"Timestamp options (for policies that require a timestamp):\n" +
			"  -tsu <url>, --tsa-url                TSA URL\n" +
			"  -tsba <user:password>, --tsa-basic-auth  Basic authentication at the TSA\n" +
			"  -tstk <token>, --tsa-token           Bearer token for the TSA\n" +
			"  -tst <thumbprint>, --tsa-ssl-thumbprint  Certificate for TLS client authentication at the TSA\n" +
			"  -tsrt <seconds>, --ts-request-timeout   Timeout of the timestamp request";

		/// <summary>
		/// The CAdES and PAdES blocks differ only in the name of their timestamp policy.
		/// </summary>
		public const string CadesSignaturePolicyOptions =
			"Policy options:\n" +
			"  -p <policy>, --policy   basic (default), cades-t, adrb (ICP-Brasil AD-RB), adrt (ICP-Brasil AD-RT)\n" +
			"  -of, --offline          Do not fetch revocation data";

		public const string PadesSignaturePolicyOptions =
			"Policy options:\n" +
			"  -p <policy>, --policy   basic (default), pades-t, adrb (ICP-Brasil AD-RB), adrt (ICP-Brasil AD-RT)\n" +
			"  -of, --offline          Do not fetch revocation data";

		/// <summary>
		/// XML signatures offer their own two policies, not the CAdES and PAdES ones.
		/// </summary>
		public const string XmlSignaturePolicyOptions =
			"Policy options:\n" +
			"  -p <policy>, --policy   xmldsig (default), xades\n" +
			"  -of, --offline          Do not fetch revocation data";
	}
}
