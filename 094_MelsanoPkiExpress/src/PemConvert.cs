using System;
using System.Text;
using System.Text.RegularExpressions;

namespace Melsano.PkiExpress {
	/// <summary>
	/// PEM (RFC 7468) text encoding of binary content under a label, used for certificates and for
	/// the activation files.
	/// </summary>
	internal static class PemConvert {

		public const string CERTIFICATE_LABEL = "CERTIFICATE";

		public static string ToString(byte[] content, string label) {
			var sb = new StringBuilder();
			sb.Append("-----BEGIN ").Append(label).Append("-----\n");
			var b64 = Convert.ToBase64String(content);
			for (int i = 0; i < b64.Length; i += 64) {
				sb.Append(b64, i, Math.Min(64, b64.Length - i)).Append('\n');
			}
			sb.Append("-----END ").Append(label).Append("-----\n");
			return sb.ToString();
		}

		/// <summary>
		/// Decodes the first PEM block of the text, whatever its label.
		/// </summary>
		public static byte[] FromString(string pem) {
			var m = Regex.Match(pem ?? "", @"-----BEGIN ([^-]+)-----(.*?)-----END \1-----", RegexOptions.Singleline);
			if (!m.Success) {
				throw new FormatException("PEM content expected");
			}
			return Convert.FromBase64String(Regex.Replace(m.Groups[2].Value, @"\s", ""));
		}
	}
}
