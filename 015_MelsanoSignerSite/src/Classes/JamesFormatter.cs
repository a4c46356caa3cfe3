namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Safe formatting of user text placed in mail bodies.
/// </summary>
public static class JamesFormatter
{
	/// <summary>
	/// The text HTML-encoded (see <see cref="StringExtensions.ToSafeHtml"/>).
	/// </summary>
	public static string ToSafeHtml(string str) => StringExtensions.ToSafeHtml(str);
}
