using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Attributes;
using Melsano.Pki;
using System.Reflection;
using System.Text;
using Melsano.Spa.Engine;

namespace Melsano.AmpliaRegNg.Site.Classes;

/// <summary>
/// Helpers the entities and services share (formatting of contacts, role groups, thumbprint hashes).
/// </summary>
public static partial class Util {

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

	public static bool IsCoordinator(this IEnumerable<Roles> roles) => roles != null && roles.Contains(Roles.Coordinator);

	public static bool IsAgent(this IEnumerable<Roles> roles) => roles != null && roles.Any(r => r == Roles.ValidationAgent || r == Roles.ConfirmationAgent);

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

	public static string FormatCpf(string cpf) {
		var d = cpf == null ? null : new string(cpf.Where(char.IsDigit).ToArray());
		return d?.Length == 11 ? $"{d[..3]}.{d[3..6]}.{d[6..9]}-{d[9..]}" : cpf;
	}

	public static string FormatCnpj(string cnpj) {
		var d = cnpj == null ? null : new string(cnpj.Where(char.IsDigit).ToArray());
		return d?.Length == 14 ? $"{d[..2]}.{d[2..5]}.{d[5..8]}/{d[8..12]}-{d[12..]}" : cnpj;
	}

	/// <summary>
	/// Upper-case hex SHA-256 of the content, the form thumbprints are stored in.
	/// </summary>
	public static string ComputeThumbprint(byte[] content) => Convert.ToHexString(SHA256.HashData(content));

	/// <summary>
	/// A thumbprint as given by a client (any case, with spaces, colons or dashes) in the stored form.
	/// </summary>
	public static string NormalizeThumbprint(string thumbprint) => thumbprint == null ? null : Regex.Replace(thumbprint, "[^0-9a-fA-F]", "").ToUpperInvariant();

	public static byte[] HashSHA256(byte[] content) => SHA256.HashData(content);

	public static byte[] GenerateChallenge(int length) => RandomNumberGenerator.GetBytes(length);

	/// <summary>
	/// Random upper-case letters.
	/// </summary>
	public static string GenerateRandomKey(int length) => new string(Enumerable.Range(0, length).Select(_ => (char)('A' + RandomNumberGenerator.GetInt32(26))).ToArray());

	/// <summary>
	/// A positive random 128-bit number (at most 39 decimal digits).
	/// </summary>
	public static System.Numerics.BigInteger GenerateUniqueSerialNumber() => new System.Numerics.BigInteger(RandomNumberGenerator.GetBytes(16), isUnsigned: true, isBigEndian: true);

	public static string EncodePem(PemObjects pemObject, byte[] content) => PkiUtil.EncodePem(pemObject, content);

	/// <summary>
	/// PEM text of content under a label of its own (e.g. "RSA SIGNATURE"), base64 in 64-character lines.
	/// </summary>
	public static string EncodePem(byte[] content, string label) =>
		$"-----BEGIN {label}-----\n{string.Join("\n", Convert.ToBase64String(content).Chunk(64).Select(c => new string(c)))}\n-----END {label}-----\n";

	/// <summary>
	/// The DER content of a PEM text (its base64 lines between the BEGIN and END lines).
	/// </summary>
	public static byte[] DecodePem(byte[] pem) {
		var text = Encoding.ASCII.GetString(pem);
		var body = string.Concat(text.Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0 && !l.StartsWith("-----")));
		return Convert.FromBase64String(body);
	}

	public static bool IsImage(string mimeType) => mimeType != null && mimeType.StartsWith("image/", StringComparison.OrdinalIgnoreCase);

	public static bool IsPdf(string mimeType) => string.Equals(mimeType, "application/pdf", StringComparison.OrdinalIgnoreCase);

	public static bool IsVideo(string mimeType) => mimeType != null && mimeType.StartsWith("video/", StringComparison.OrdinalIgnoreCase);

	/// <summary>
	/// The file extension of a MIME type, with its dot (".jpeg" for "image/jpeg"); empty for none.
	/// </summary>
	public static string GetExtension(string mimeType) {
		if (string.IsNullOrEmpty(mimeType)) {
			return "";
		}
		var ext = HeyRed.Mime.MimeTypesMap.GetExtension(mimeType);
		return string.IsNullOrEmpty(ext) ? "" : "." + ext;
	}

	/// <summary>
	/// The image type of the content by its leading bytes (JPEG, PNG, GIF, BMP, WEBP); JPEG when unknown.
	/// </summary>
	public static string GetImageMimeTypeByBytes(byte[] content) {
		var mimeType = GetMimeTypeByBytes(content);
		return IsImage(mimeType) ? mimeType : "image/jpeg";
	}

	/// <summary>
	/// The type of the content by its leading bytes; application/octet-stream when unknown.
	/// </summary>
	public static string GetMimeTypeByBytes(byte[] content) {
		static bool starts(byte[] c, params byte[] p) => c != null && c.Length >= p.Length && c.Take(p.Length).SequenceEqual(p);
		if (starts(content, 0xFF, 0xD8, 0xFF)) return "image/jpeg";
		if (starts(content, 0x89, 0x50, 0x4E, 0x47)) return "image/png";
		if (starts(content, 0x47, 0x49, 0x46, 0x38)) return "image/gif";
		if (starts(content, 0x42, 0x4D)) return "image/bmp";
		if (starts(content, 0x52, 0x49, 0x46, 0x46) && content.Length >= 12 && Encoding.ASCII.GetString(content, 8, 4) == "WEBP") return "image/webp";
		if (starts(content, 0x25, 0x50, 0x44, 0x46)) return "application/pdf";
		return "application/octet-stream";
	}

	/// <summary>
	/// A file name without the characters the file systems reject.
	/// </summary>
	public static string SanitizeFileName(this string fileName) {
		var invalid = new HashSet<char>(System.IO.Path.GetInvalidFileNameChars().Concat(new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }));
		return new string(fileName.Where(c => !invalid.Contains(c)).ToArray()).Trim();
	}

	/// <summary>
	/// Edit distance where insertions, deletions, substitutions and swaps of two adjacent characters
	/// each count as one.
	/// </summary>
	public static int GetOptimalStringAlignmentDistance(string a, string b) {
		var d = new int[a.Length + 1, b.Length + 1];
		for (var i = 0; i <= a.Length; i++) d[i, 0] = i;
		for (var j = 0; j <= b.Length; j++) d[0, j] = j;
		for (var i = 1; i <= a.Length; i++) {
			for (var j = 1; j <= b.Length; j++) {
				var cost = a[i - 1] == b[j - 1] ? 0 : 1;
				d[i, j] = Math.Min(Math.Min(d[i - 1, j] + 1, d[i, j - 1] + 1), d[i - 1, j - 1] + cost);
				if (i > 1 && j > 1 && a[i - 1] == b[j - 2] && a[i - 2] == b[j - 1]) {
					d[i, j] = Math.Min(d[i, j], d[i - 2, j - 2] + 1);
				}
			}
		}
		return d[a.Length, b.Length];
	}

	/// <summary>
	/// The values of the enum for the flavour: those marked for no flavour or for this one.
	/// </summary>
	public static List<T> GetValuesForFlavours<T>(Flavours flavour) where T : struct, Enum =>
		typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static)
			.Where(f => f.GetCustomAttributes<FlavourValueAttribute>().All(a => a.Flavour == flavour))
			.Select(f => (T)f.GetValue(null)!)
			.Distinct()
			.ToList();

	/// <summary>
	/// The site name as it goes into video conference room names: spaces become hyphens and only
	/// ASCII letters, digits and hyphens remain.
	/// </summary>
	public static string GetVideoconferenceRoomSiteName(string siteName) => Regex.Replace((siteName ?? "").Replace(" ", "-"), "[^a-zA-Z0-9-]", "");

	/// <summary>
	/// Splits a room's full name ("appId/Site-Name-123-456-789-1", possibly with "@domain") into the
	/// app id, the site name, the order number ("123-456-789") and the conference index.
	/// </summary>
	public static (string appId, string siteName, string orderNumber, int index) GetDataFromVideoconferenceRoomName(string fqn) {
		var room = fqn ?? "";
		string appId = null;
		var at = room.IndexOf('@');
		if (at >= 0) room = room[..at];
		var slash = room.LastIndexOf('/');
		if (slash >= 0) {
			appId = room[..slash];
			room = room[(slash + 1)..];
		}
		var parts = room.Split('-');
		if (parts.Length < 5) {
			throw new FormatException($"Unexpected video conference room name: {fqn}");
		}
		var n = parts.Length;
		return (appId, string.Join("-", parts[..(n - 4)]), string.Join("-", parts[(n - 4)..(n - 1)]), int.Parse(parts[n - 1]));
	}

}
