/*
 * String helpers for storage and display: phone normalization to E.164 with Brazil as the default
 * region, length cropping, normalizations for database matching of numbers, emails and names,
 * masking the middle of a string, and hex-to-decimal conversion. Most return the input unchanged,
 * or null, for null or empty strings; Crop throws on null instead.
 */
using PhoneNumbers;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Text.RegularExpressions;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Classes;

[SuppressMessage("Maintainability", "CA1510:Use ArgumentNullException throw helper")]
public static class StringExtensions
{
	public static string NormalizePhone(this string phone, bool removeFormatCharacters = false)
	{
		if (string.IsNullOrEmpty(phone))
		{
			return null;
		}

		var phoneUtil = PhoneNumberUtil.GetInstance();
		// Numbers without a leading + are read as Brazilian, so "11 98765-4321" formats as
		// "+5511987654321". Input that cannot be parsed throws NumberParseException.
		var phoneNumber = phoneUtil.Parse(phone, "BR");
		string formatted = phoneUtil.Format(phoneNumber, PhoneNumberFormat.E164);

		if (removeFormatCharacters)
		{
			formatted = RemovePhoneFormatCharacters(formatted);
		}

		return formatted;
	}

	public static string RemovePhoneFormatCharacters(this string phone)
	{
		if (string.IsNullOrEmpty(phone)) return null;
		// Strips only spaces and dashes, so "+55 11 98765-4321" becomes "+5511987654321";
		// parentheses and dots stay.
		return phone.Replace(" ", string.Empty).Replace("-", string.Empty);
	}
	
	public static string Crop(this string s, int maxLength)
	{
		if (s == null) throw new ArgumentNullException(nameof(s));

		// "abcdef" cropped to 4 gives "abcd". A negative maxLength makes Substring throw
		// ArgumentOutOfRangeException.
		if (s.Length > maxLength) 
			return s.Substring(0, maxLength);
		return s;
	}

	public static string DbNormalizeNumber(this string s)
	{
		if (string.IsNullOrEmpty(s)) return s;
		var sNormalized = s.ToUpperInvariant().RemoveDiacritics().RemovePunctuation();
		// Removes every whitespace character, not just runs of spaces, so number formats that
		// differ only in spacing compare equal.
		return Regex.Replace(sNormalized, @"\s", "");
	}

	public static string DbNormalizeEmail(this string s)
	{
		if (string.IsNullOrEmpty(s)) return s;
		// Email is upper-cased and trimmed so that lookups ignore case and surrounding spaces.
		return s.ToUpperInvariant().Trim();
	}
	
	public static string DbNormalizeName(this string s)
	{
		if (string.IsNullOrEmpty(s)) return s;
		// Collapses each run of whitespace, including tabs and newlines, into a single space.
		return Regex.Replace(s.DbNormalize(), @"\s+", " ");
	}
	
	public static string Obfuscate(this string str, int keepAtStart, int keepAtEnd)
    {
        // Strings no longer than the kept parts are returned unmasked. "12345678" with 2 and 2
        // gives "12••••78".
        if (string.IsNullOrEmpty(str) || str.Length <= keepAtStart + keepAtEnd)
            return str;

		string begginning = str.Substring(0, keepAtStart);
		string ending = str.Substring(str.Length - keepAtEnd, keepAtEnd);
		string obfuscated = new string('•', str.Length - (keepAtStart + keepAtEnd));

		return begginning + obfuscated + ending;
    }

	public static string ObfuscatePhoneNumber(this string str) 
	{
		if (str == null) 
		{
			return null;
		}
		
		// Keeps the first 4 and last 3 characters, so "+5511987654321" becomes "+551•••••••321".
		return str.Obfuscate(4, 3);
	}

	public static string HexToBigIntegerString(this string hex)
	{
		if (string.IsNullOrEmpty(hex)) return hex;
		// The 0x prefix is optional and matched case-insensitively. "0x1A" and "1a" both give
		// "26"; a string that is not hex throws FormatException.
		if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) hex = hex.Substring(2);
		return BigInteger.Parse(hex, System.Globalization.NumberStyles.HexNumber).ToString();
	}
}
