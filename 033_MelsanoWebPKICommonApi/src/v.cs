// Stands in for the string decryptor class `v` that the obfuscator generated and that is missing
// from the tree. It CANNOT decode: the hidden strings are not recoverable here, so A returns a
// marker naming the id instead of the text. Callers that need the real text (the PKI SDK licence
// name and content in CommandsBase) therefore fail exactly as they would without a licence.
internal static class v {
	internal static string A(int id) {
		return "\u0001hidden-string:" + id;
	}
}

namespace Melsano.WebPki.CommonApi {
	/// <summary>
	/// Stands in for the second string decryptor of this assembly (Strings.Get, used for the
	/// messages of WebPkiServiceParameters), missing like `v`. It CANNOT decode either: Get
	/// returns a marker naming the id, so those error messages carry no text.
	/// </summary>
	internal static class Strings {
		internal static string Get(int id) {
			return v.A(id);
		}
	}
}
