using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Configuration;
using Melsano.TelreTo.Site.Entities;
using Microsoft.Extensions.Options;

namespace Melsano.TelreTo.Site.Services;

/// <summary>
/// Gives the document key generator of a subscription's key type, or of the site default
/// (General:DefaultDocumentKeyType) when the subscription has none.
/// </summary>
public class DocumentKeyGeneratorProvider(IOptions<AppGeneralConfig> appConfig)
{
	public IDocumentKeyGenerator GetGenerator(Subscription sub)
		=> GetGenerator(sub?.DocumentKeyType ?? appConfig.Value.DefaultDocumentKeyType);

	public static IDocumentKeyGenerator GetGenerator(DocumentKeyTypes type) => type switch
	{
		// No key to encrypt identifiers with is configured anywhere in the site, so both GUID
		// types carry the document id as it is.
		DocumentKeyTypes.Guid or DocumentKeyTypes.Unencrypted => new GuidDocumentKeyGenerator(),
		DocumentKeyTypes.AlphaCode12 => new AlphaCodeDocumentKeyGenerator(12, 1),
		DocumentKeyTypes.AlphaCode12In2Groups => new AlphaCodeDocumentKeyGenerator(12, 2),
		DocumentKeyTypes.AlphaCode12In4Groups => new AlphaCodeDocumentKeyGenerator(12, 4),
		DocumentKeyTypes.AlphaCode16 => new AlphaCodeDocumentKeyGenerator(16, 1),
		DocumentKeyTypes.AlphaCode20 => new AlphaCodeDocumentKeyGenerator(20, 1),
		DocumentKeyTypes.AlphaCode20In4Groups => new AlphaCodeDocumentKeyGenerator(20, 4),
		DocumentKeyTypes.AlphaCode24 => new AlphaCodeDocumentKeyGenerator(24, 1),
		DocumentKeyTypes.AlphaCode25 => new AlphaCodeDocumentKeyGenerator(25, 1),
		_ => throw new NotSupportedException($"Unsupported document key type: {type}"),
	};
}

/// <summary>
/// The key is the document id itself, so the document is known from its key.
/// </summary>
public class GuidDocumentKeyGenerator : IDocumentKeyGenerator
{
	public int Length => 36;
	public string? Mask => null;
	public string Generate(Guid? documentId = default) => (documentId ?? Guid.NewGuid()).ToString();
	public Guid? GetDocumentId(string key) => Guid.TryParse(key, out var id) ? id : null;
	public string Format(string key) => TryParse(key, out var k) ? k : key;

	public bool TryParse(string s, out string key)
	{
		key = Guid.TryParse(s?.Trim(), out var id) ? id.ToString() : null;
		return key != null;
	}
}

/// <summary>
/// A random code of letters and digits (none that read alike: 0/O, 1/I) whose last character is
/// a checksum of the others, shown in equal groups joined by dashes. It does not tell the
/// document id.
/// </summary>
public class AlphaCodeDocumentKeyGenerator(int length, int groups) : IDocumentKeyGenerator
{
	private const string Alphabet = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

	public int Length => length;

	public string? Mask => groups > 1
		? string.Join("-", Enumerable.Repeat(new string('A', length / groups), groups))
		: null;

	public string Generate(Guid? documentId = default)
	{
		var sb = new StringBuilder(length);
		for (int i = 0; i < length - 1; i++)
		{
			sb.Append(Alphabet[RandomNumberGenerator.GetInt32(Alphabet.Length)]);
		}
		sb.Append(checksum(sb.ToString()));
		return sb.ToString();
	}

	public Guid? GetDocumentId(string key) => null;

	public string Format(string key)
	{
		var value = TryParse(key, out var k) ? k : key;
		if (groups <= 1 || value.Length != length)
		{
			return value;
		}
		var size = length / groups;
		return string.Join("-", Enumerable.Range(0, groups).Select(g => value.Substring(g * size, g == groups - 1 ? length - g * size : size)));
	}

	public bool TryParse(string s, out string key)
	{
		key = null;
		if (string.IsNullOrEmpty(s))
		{
			return false;
		}
		var value = new string(s.Where(char.IsLetterOrDigit).Select(char.ToUpperInvariant).ToArray());
		if (value.Length != length || value.Any(c => Alphabet.IndexOf(c) < 0) || checksum(value[..^1]) != value[^1])
		{
			return false;
		}
		key = value;
		return true;
	}

	private static char checksum(string value)
	{
		int sum = 0;
		for (int i = 0; i < value.Length; i++)
		{
			sum += (i + 1) * Alphabet.IndexOf(value[i]);
		}
		return Alphabet[sum % Alphabet.Length];
	}
}
