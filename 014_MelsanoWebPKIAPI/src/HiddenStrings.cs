// Stand in for the obfuscator's string decryptors `t` and StringResolver, whose classes and
// string tables are not in the tree. They CANNOT decode: every call returns a marker naming the
// string's number, never its text. Whatever needs the real text gets the marker: the command
// names that Commands.CallCommand dispatches on (so no command is reached by its name), the
// messages of the commands and dialogs, the known-folder ids, the relay URL paths.
internal static class t
{
	internal static string A(int id)
	{
		return "\u0001hidden-string:" + id;
	}
}

internal static class StringResolver
{
	internal static string GetString(int id)
	{
		return t.A(id);
	}
}
