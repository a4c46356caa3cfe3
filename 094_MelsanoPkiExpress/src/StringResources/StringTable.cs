namespace StringResources {
	/// <summary>
	/// Stands in for the string decryptor class StringTable that the obfuscator generated and that
	/// is missing from the tree. It CANNOT decode: the hidden strings are not recoverable here, so
	/// GetString returns a marker naming the id instead of the text. Whatever needs the real text
	/// (the activation and licence keys and headers, the names of the config, generate-key and
	/// edit-pdf commands, some help lines and messages) does not work.
	/// </summary>
	internal static class StringTable {
		internal static string GetString(int id) {
			return "\u0001hidden-string:" + id;
		}
	}
}
