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
}
