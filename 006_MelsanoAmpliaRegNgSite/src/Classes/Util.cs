using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Helpers the entities and services share (formatting of contacts, role groups, thumbprint hashes).
/// </summary>
public static class Util {

	public static string FormatCep(string cep) {
		// 01310100 becomes 01310-100.
		return Regex.Replace(cep, @"(\w{5})(\w{3})", "$1-$2");
	}

	public static string FormatPhoneNumber(string phone) {
		try {
			var phoneUtil = PhoneNumbers.PhoneNumberUtil.GetInstance();
			// With no default region, only numbers in international form (leading +) parse.
			var number = phoneUtil.Parse(phone, null);
			return phoneUtil.Format(number, PhoneNumbers.PhoneNumberFormat.NATIONAL);
		} catch {
			return phone;
		}
	}

	public static bool IsCoordinator(IEnumerable<Roles> roles) => roles != null && roles.Contains(Roles.Coordinator);

	public static bool IsAgent(IEnumerable<Roles> roles) => roles != null && roles.Any(r => r == Roles.ValidationAgent || r == Roles.ConfirmationAgent);

	public static HashAlgorithm GetHashAlgorithmByLength(int byteLength) => byteLength switch {
		20 => EngineUtil.CreateHashAlgorithm(HashAlgorithmName.SHA1),
		32 => EngineUtil.CreateHashAlgorithm(HashAlgorithmName.SHA256),
		48 => EngineUtil.CreateHashAlgorithm(HashAlgorithmName.SHA384),
		64 => EngineUtil.CreateHashAlgorithm(HashAlgorithmName.SHA512),
		_ => throw new NotSupportedException($"Unsupported hash length: {byteLength}"),
	};

	/// <summary>
	/// Comma-separated enum names; empty or null gives an empty list.
	/// </summary>
	public static List<T> ParseEnumListOrNone<T>(string list) where T : struct, Enum
		=> string.IsNullOrWhiteSpace(list) ? new List<T>() : parseEnumList<T>(list);

	/// <summary>
	/// Comma-separated enum names; empty or null gives every value of the enum.
	/// </summary>
	public static List<T> ParseEnumListOrAll<T>(string list) where T : struct, Enum
		=> string.IsNullOrWhiteSpace(list) ? Enum.GetValues<T>().Distinct().ToList() : parseEnumList<T>(list);

	private static List<T> parseEnumList<T>(string list) where T : struct, Enum
		=> list.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(n => Enum.Parse<T>(n, true)).ToList();

	/// <summary>
	/// Dates as yyyy-MM-dd.
	/// </summary>
	public static bool TryParseIso8601Date(string s, out DateTime date)
		=> DateTime.TryParseExact(s, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out date);

	public static DateTime ParseIso8601Date(string s)
		=> TryParseIso8601Date(s, out var date) ? date : throw new FormatException($"Invalid ISO 8601 date: '{s}'");

	/// <summary>
	/// With the first issue key disabled the second one is the only key, so it carries no number.
	/// </summary>
	public static string GetIssueKey2Suffix(bool disableIssueKey1) => disableIssueKey1 ? "" : " 2";

	/// <summary>
	/// Luhn check digit of the number.
	/// </summary>
	public static int GetOrderNumberCheckDigit(int number) {
		var sum = 0;
		var doubleIt = true;
		for (var n = number; n > 0; n /= 10, doubleIt = !doubleIt) {
			var d = n % 10;
			if (doubleIt) {
				d *= 2;
				if (d > 9) d -= 9;
			}
			sum += d;
		}
		return (10 - sum % 10) % 10;
	}

	/// <summary>
	/// A PEM or bare base64 RSA private key, PKCS#8 unless PKCS#1 is given.
	/// </summary>
	public static RSA DecodePrivateKey(string content, PKType? type) {
		var rsa = RSA.Create();
		if (content.Contains("-----BEGIN")) {
			rsa.ImportFromPem(content);
			return rsa;
		}
		var bytes = Convert.FromBase64String(content.Trim());
		if (type == PKType.PKCS1)
			rsa.ImportRSAPrivateKey(bytes, out _);
		else
			rsa.ImportPkcs8PrivateKey(bytes, out _);
		return rsa;
	}

	/// <summary>
	/// Content octets of a DER INTEGER: minimal two's complement, big-endian.
	/// </summary>
	public static byte[] GetDerValue(System.Numerics.BigInteger value) => value.ToByteArray(isUnsigned: false, isBigEndian: true);

	public static string ConvertToHexString(this byte[] bytes) => Convert.ToHexString(bytes);

	/// <summary>
	/// Event details listing changed properties, one "Name: old -> new" per line, cut to maxLength
	/// characters (the size of the details column).
	/// </summary>
	public static string EncodeEntityChanges(IEnumerable<EntityChange> changes, int maxLength) {
		var text = string.Join("\n", changes.Select(c => $"{c.PropertyName}: {c.OldValue} -> {c.NewValue}"));
		return text.Length > maxLength ? text[..maxLength] : text;
	}
}
