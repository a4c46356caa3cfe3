/*
 * Fixed English texts for the program's output, help and errors, each a read-only property
 * returning a literal. Those with {0} or {1} are composite format strings for string.Format, such
 * as through Util.Fill, so each caller must pass one argument per placeholder or a FormatException
 * follows.
 */
namespace Melsano.PkiExpress {
	/// <summary>
	/// The program's text resources (the resource file is not in the tree; the texts are written
	/// from where they are used).
	/// </summary>
	internal static class Resources {
		/// <summary>
		/// The four leading spaces indent help lines under their syntax line.
		/// </summary>
		public static string CertTypes_DescriptionMessage => "    The certificate file may be DER (binary) or PEM (Base64 text) encoded.";
		/// <summary>
		/// Two arguments: Fill("sign", 2) gives "The command 'sign' takes no arguments, but 2 were
		/// given."
		/// </summary>
		public static string Exception_CommandDoesNotSupportArgsFormat => "The command '{0}' takes no arguments, but {1} were given.";
		/// <summary>
		/// Joins two values with one space: Fill("SHA-256", "AB12") gives "SHA-256 AB12".
		/// </summary>
		public static string MessageDigest_AlgorithmHex => "{0} {1}";
		public static string OpenPadesCommand_CertifiedDateReference => "Certified date reference";
		public static string OpenPadesCommand_MessageDigest => "Message digest";
		/// <summary>
		/// One argument, the signature's number.
		/// </summary>
		public static string OpenPadesCommand_SignatureN => "Signature {0}";
		public static string OpenPadesCommand_SignaturesCount => "Signatures found: {0}";
		public static string OpenPadesCommand_SignerCertificate => "Signer certificate:";
		public static string OpenPadesCommand_SigningTime => "Signing time";
		public static string OpenPadesCommand_ValidationResult => "Validation results:";
		public static string OpenPadesCommand_ValidationResult_Info => "(if any errors are listed below, the signature should be rejected.)";
		public static string ReadCertificateCommand_Description => "Reads a certificate from a file or from the certificate store";
		public static string Syntax_ReadCertificate_Content => "    Outputs the certificate's content (PEM unless -d is given).";
		public static string Syntax_ReadCertificate_Der => "    With -c, outputs the content DER (binary) encoded.";
		public static string Syntax_ReadCertificate_File => "    Certificate file to read (without it, the certificate comes from the store options).";
		public static string Syntax_ReadCertificate_Info => "    Outputs the certificate's information (the default).";
	}
}
