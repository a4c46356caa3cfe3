// Placeholder for the obfuscator's string decryptor `t`, whose class and string table are not in
// the tree. It cannot decode: every call returns a marker naming the string's number, never its
// text. Code that needs the real text (time zone ids, cache folder names, PEM markers, C14N URIs,
// LAPP URLs, messages) gets the marker instead and fails or shows the marker.
internal static class t
{
	internal static string A(int id)
	{
		return "[hidden string " + id + "]";
	}
}
