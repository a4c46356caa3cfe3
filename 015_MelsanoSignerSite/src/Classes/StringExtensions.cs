using System.Globalization;
using System.Text.RegularExpressions;
using Melsano.Spa.Engine;
using PhoneNumbers;

namespace Melsano.Signer.Site.Classes;

/// <summary>
/// Normalizations of identifiers, phones and free text that the searches and entities compare on.
/// </summary>
public static class StringExtensions
{
	private static readonly Regex nonDigits = new(@"[^\d]");
	private static readonly Regex specialCharacters = new("[^A-Za-z0-9]");
	private static readonly Regex spaces = new(@"\s+");

	/// <summary>
	/// Keeps only ASCII letters and digits, so "123.456.789-09" gives "12345678909".
	/// </summary>
	public static string RemoveSpecialCharacters(this string str)
		=> string.IsNullOrEmpty(str) ? str : specialCharacters.Replace(str, string.Empty);

	public static string RemoveNonDigits(this string str)
		=> string.IsNullOrEmpty(str) ? str : nonDigits.Replace(str, string.Empty);

	/// <summary>
	/// Lower case without diacritics and with single spaces, e.g. " José  Silva" gives "jose silva".
	/// </summary>
	public static string NormalizeForSearch(this string str)
		=> str == null ? null : spaces.Replace(str.RemoveDiacritics().ToLowerInvariant(), " ").Trim();

	/// <summary>
	/// E.164 form with BR as the default region ("(11) 91234-5678" gives "+5511912345678"), without
	/// the "+" when onlyDigits. A number that does not parse keeps only its digits.
	/// </summary>
	public static string NormalizePhone(this string phone, bool onlyDigits = true)
	{
		if (string.IsNullOrWhiteSpace(phone))
			return null;
		string formatted;
		try
		{
			var phoneUtil = PhoneNumberUtil.GetInstance();
			formatted = phoneUtil.Format(phoneUtil.Parse(phone, "BR"), PhoneNumberFormat.E164);
		}
		catch (NumberParseException)
		{
			return phone.RemoveNonDigits();
		}
		return onlyDigits ? formatted.RemoveNonDigits() : formatted;
	}

	/// <summary>
	/// The string cut to at most maxLength characters.
	/// </summary>
	public static string Truncate(this string str, int maxLength)
		=> str == null || str.Length <= maxLength ? str : str.Substring(0, maxLength);

	private static readonly Regex namedPlaceholder = new(@"\{(\w+)\}");

	/// <summary>
	/// Fills "{Name}" placeholders from the object's properties, e.g. "Invalid e-mail {Email}" with
	/// new { Email = "a@b" }; placeholders the object lacks stay as they are.
	/// </summary>
	public static string NameFormat(this string str, object properties)
	{
		if (string.IsNullOrEmpty(str) || properties == null)
			return str;
		return namedPlaceholder.Replace(str, m =>
		{
			var property = properties.GetType().GetProperty(m.Groups[1].Value);
			return property == null ? m.Value : Convert.ToString(property.GetValue(properties), CultureInfo.InvariantCulture);
		});
	}

	/// <summary>
	/// Null for a null, empty or blank text; otherwise the text as it is.
	/// </summary>
	public static string NonEmptyOrNull(this string str)
		=> string.IsNullOrWhiteSpace(str) ? null : str;

	/// <summary>
	/// The trimmed text, or null when nothing is left.
	/// </summary>
	public static string TrimToNull(this string str)
		=> string.IsNullOrWhiteSpace(str) ? null : str.Trim();

	/// <summary>
	/// The file name without its last extension ("a.tar.gz" gives "a.tar").
	/// </summary>
	public static string RemoveFileExtension(this string str)
	{
		var dot = str?.LastIndexOf('.') ?? -1;
		return dot < 0 ? str : str[..dot];
	}

	/// <summary>
	/// Every bracketed index one up, so a zero-based model key reads one-based ("files[0].Name" gives "files[1].Name").
	/// </summary>
	public static string IncrementIndexes(this string str)
		=> str == null ? null : Regex.Replace(str, @"\[(\d+)\]", m => $"[{int.Parse(m.Groups[1].Value) + 1}]");

	/// <summary>
	/// The last n digits of the text (e.g. of a card number), ignoring any other character.
	/// </summary>
	public static string LastNDigits(this string str, int n)
	{
		var digits = str?.RemoveNonDigits();
		if (string.IsNullOrEmpty(digits)) return digits;
		return digits.Length <= n ? digits : digits.Substring(digits.Length - n);
	}

	/// <summary>
	/// Drops the spaces and dashes people type in phone numbers; null for an empty phone.
	/// </summary>
	public static string RemovePhoneFormatCharacters(this string phone)
	{
		if (string.IsNullOrEmpty(phone)) return null;
		return phone.Replace(" ", string.Empty).Replace("-", string.Empty);
	}

	/// <summary>
	/// Capitalizes the first letter; the rest keeps its case.
	/// </summary>
	public static string FirstLetterUppercase(this string str)
	{
		if (string.IsNullOrEmpty(str)) return str;
		return char.ToUpper(str[0]) + str.Substring(1);
	}

	private static readonly Regex templateVariable = new(@"{([^}{]+?)}");

	/// <summary>
	/// The names inside the {variable} placeholders of a template text, in order ("{a}-{b}" gives
	/// a and b).
	/// </summary>
	public static List<string> GetTemplateVariables(this string template)
		=> templateVariable.Matches(template).Select(m => m.Groups[1].Value).ToList();

	/// <summary>
	/// The value without braces, so a value put into a template cannot open placeholders of its
	/// own; null stays null.
	/// </summary>
	public static string RemoveBrackets(this string str)
		=> str?.Replace("{", string.Empty).Replace("}", string.Empty);

	/// <summary>
	/// The text HTML-encoded for a mail body.
	/// </summary>
	public static string ToSafeHtml(this string str)
		=> str == null ? null : System.Net.WebUtility.HtmlEncode(str);
}
