using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace Melsano.Pki {
	/// <summary>
	/// Helper functions and global hooks of the library.
	/// </summary>
	public static class PkiUtil {

		/// <summary>
		/// The timestamp requester that signers use when none is given to them.
		/// </summary>
		public static ITimestampRequester GlobalTimestampRequester { get; set; }

		/// <summary>
		/// Configures the certificate validation of offline (quick) signatures.
		/// </summary>
		public static Action<CertificateValidationOptions> OfflineSignerConfigurator { get; set; } = options => { };

		/// <summary>
		/// The last exception the library's logger got.
		/// </summary>
		public static Exception LastLogException { get; set; }

		public static void FlushLog() {
			PkiConfig.Logger?.Flush();
		}

		/// <summary>
		/// Decodes a hexadecimal string; spaces, colons and dashes between bytes are ignored.
		/// </summary>
		public static byte[] DecodeHexString(string s) {
			var hex = new string(s.Where(c => !char.IsWhiteSpace(c) && c != ':' && c != '-').ToArray());
			if (hex.Length % 2 != 0) {
				throw new FormatException("Odd number of hexadecimal digits");
			}
			return Convert.FromHexString(hex);
		}

		public static string EncodeToHexString(byte[] bytes, string separator = "", bool upperCase = true) {
			return string.Join(separator ?? string.Empty, bytes.Select(b => b.ToString(upperCase ? "X2" : "x2")));
		}

		/// <summary>
		/// The first of the values that is neither null nor empty.
		/// </summary>
		public static string Coalesce(params string[] values) {
			return values.FirstOrDefault(v => !string.IsNullOrEmpty(v));
		}

		public static bool ByteArraySequenceEqual(byte[] first, byte[] second) {
			return first.ByteArraySequenceEqual(second);
		}

		/// <summary>
		/// Encodes the content as PEM, with the header of the given object type.
		/// </summary>
		public static string EncodePem(PemObjects pemObject, byte[] content) {
			var header = InternalUtil.GetPemHeader(pemObject);
			var sb = new StringBuilder();
			sb.Append("-----BEGIN ").Append(header).Append("-----\n");
			sb.Append(Convert.ToBase64String(content, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n")).Append('\n');
			sb.Append("-----END ").Append(header).Append("-----\n");
			return sb.ToString();
		}

		/// <summary>
		/// Compresses with Deflate (the library's transfer data and compressed objects).
		/// </summary>
		public static byte[] Compress(byte[] content) {
			using (var output = new MemoryStream()) {
				using (var deflate = new DeflateStream(output, CompressionLevel.Optimal, true)) {
					deflate.Write(content, 0, content.Length);
				}
				return output.ToArray();
			}
		}

		public static byte[] Decompress(byte[] compressed) {
			using (var input = new DeflateStream(new MemoryStream(compressed), CompressionMode.Decompress))
			using (var output = new MemoryStream()) {
				input.CopyTo(output);
				return output.ToArray();
			}
		}
	}
}
