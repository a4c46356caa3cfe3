using System.Collections.Generic;
using System.Linq;

namespace Melsano.WebPki.CommonApi {
	/// <summary>
	/// The small helpers the code calls, as extensions or through Util (in the PKI library they
	/// are internal, so they cannot be reached from here).
	/// </summary>
	internal static class Util {

		internal static bool ByteArraySequenceEqual(this byte[] first, byte[] second) {
			if (first == null || second == null) return first == second;
			if (first.Length != second.Length) return false;
			for (int i = 0; i < first.Length; i++) {
				if (first[i] != second[i]) return false;
			}
			return true;
		}

		internal static bool ListAny<T>(this List<T> list) {
			return list != null && list.Count > 0;
		}

		/// <summary>
		/// "NoProductLicense" gives "no_product_license" (the error codes sent to the add-on).
		/// </summary>
		internal static string ToSnakeCase(string s) {
			return string.Concat(s.Select((x, i) => i > 0 && char.IsUpper(x) ? "_" + x : x.ToString())).ToLower();
		}
	}
}
