using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Melsano.Pki {

	/// 
	/// Helper methods for generation and formatting of alpha codes.
	/// 
	public static class AlphaCode {

		/// <summary>
		/// 32 symbols, so each character takes exactly 5 random bits as an index 0..31.
		/// </summary>
		const string ALPHABET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

		static int defaultSize = 16;

		/// 
		/// Gets or sets the default size of alpha codes
		/// 
		public static int DefaultSize {
			get {
				return defaultSize;
			}
			set {
				defaultSize = value;
			}
		}

		/// 
		/// Generates an alpha code using the 
		/// defined DefaultSize
		/// 
		public static string Generate() {
			return Generate(DefaultSize);
		}

		/// 
		/// Generates an alpha code with a given size.
		/// 
		public static string Generate(int codeSize) {
			// Bytes for codeSize * 5 bits, rounded up. For example, 16 characters need 80 bits =
			// 10 bytes, and 15 need 75 bits, giving ceil(9.375) = 10. A size of 0 yields an empty
			// code.
			byte[] randomBytes = new byte[(int) Math.Ceiling(codeSize * 5.0 / 8)];
			using (var rng = RandomNumberGenerator.Create()) {
				rng.GetBytes(randomBytes);
			}
			BitArray bits = new BitArray(randomBytes);

			StringBuilder code = new StringBuilder();
			for (int i = 0; i < codeSize; i++) {
				// BitArray yields each byte's least significant bit first; five consecutive bits
				// are packed most significant first.
				int codeOffset = 
					(bits[i * 5    ] ? 1 : 0) << 4 | 
					(bits[i * 5 + 1] ? 1 : 0) << 3 | 
					(bits[i * 5 + 2] ? 1 : 0) << 2 | 
					(bits[i * 5 + 3] ? 1 : 0) << 1 | 
					(bits[i * 5 + 4] ? 1 : 0);
				code.Append(ALPHABET[codeOffset]);
			}
			return code.ToString();
		}

		/// 
		/// Formats an alpha code with an adequate number of groups.
		/// 
		/// 
		/// The groups are separated by dashes. This method tries to find an adequate
		/// number of groups. If it fails, the code will consist of just one group.
		/// 
		public static string Format(string code) {
			if (code == null) {
				throw new ArgumentNullException("code");
			}
			// Trimmed before measuring, so surrounding whitespace does not change the grouping.
			code = code.Trim();
			int nGroups;
			// Each listed length divides evenly, for example 16 gives 4 groups of 4 and 30 gives 6
			// of 5. Other lengths stay one group.
			switch (code.Length) {
			case 8:
				nGroups = 2;
				break;
			case 9:
				nGroups = 3;
				break;
			case 10:
				nGroups = 2;
				break;
			case 12:
				nGroups = 3;
				break;
			case 15:
				nGroups = 3;
				break;
			case 16:
				nGroups = 4;
				break;
			case 20:
				nGroups = 5;
				break;
			case 24:
				nGroups = 6;
				break;
			case 25:
				nGroups = 5;
				break;
			case 28:
				nGroups = 7;
				break;
			case 30:
				nGroups = 6;
				break;
			default:
				nGroups = 1;
				break;
			}
			return Format(code, nGroups);
		}

		/// 
		/// Formats an alpha code with a given number of groups.
		/// 
		/// 
		/// The groups are separated by dashes.
		/// 
		public static string Format(string code, int nGroups) {
			if (code == null) {
				throw new ArgumentNullException("code");
			}
			if (nGroups < 1) {
				throw new ArgumentOutOfRangeException("nGroups", "nGroups must not be less than 1");
			}
			// A group count that does not divide the length returns the code unchanged instead of
			// uneven groups.
			if (nGroups == 1 || (code.Length % nGroups != 0)) {
				return code;
			}
			int groupSize = code.Length / nGroups;
			string[] parts = Enumerable.Range(0, nGroups).Select(i => code.Substring(i * groupSize, groupSize)).ToArray();
			return string.Join("-", parts);
		}

		/// 
		/// Parses a formatted alpha code, returning the unformatted value.
		/// 
		public static string Parse(string formattedCode) {
			if (formattedCode == null) {
				throw new ArgumentNullException("formattedCode");
			}
			// Strips whitespace, dashes, plus signs and underscores only. Case and other
			// characters are kept, with no check against ALPHABET.
			return Regex.Replace(formattedCode, @"[\s\-+_]", string.Empty);
		}
	}
}
