using System;
using System.Linq;
using Melsano.Pki;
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
/// The key is the document id itself, so the document is known from its key: stored as its 32 hex
/// digits in upper case, as Util.ParseDocumentKey leaves a given key (the key column's length), shown
/// with dashes.
/// </summary>
public class GuidDocumentKeyGenerator : IDocumentKeyGenerator
{
	public int Length => 32;
	public string? Mask => null;
	public string Generate(Guid? documentId = default) => (documentId ?? Guid.NewGuid()).ToString("N").ToUpperInvariant();
	public Guid? GetDocumentId(string key) => Guid.TryParse(key, out var id) ? id : null;
	public string Format(string key) => Guid.TryParse(key?.Trim(), out var id) ? id.ToString() : key;

	public bool TryParse(string s, out string key)
	{
		key = Guid.TryParse(s?.Trim(), out var id) ? id.ToString("N").ToUpperInvariant() : null;
		return key != null;
	}
}

/// <summary>
/// A random code over the 32-symbol alphabet of Melsano.Pki.AlphaCode (A-Z and 2-7), shown in
/// equal groups joined by dashes. It does not tell the document id.
/// </summary>
public class AlphaCodeDocumentKeyGenerator(int length, int groups) : IDocumentKeyGenerator
{
	public int Length => length;

	public string? Mask => groups > 1
		? string.Join("-", Enumerable.Repeat(new string('A', length / groups), groups))
		: null;

	public string Generate(Guid? documentId = default) => AlphaCode.Generate(length);

	public Guid? GetDocumentId(string key) => null;

	public string Format(string key) => AlphaCode.Format(TryParse(key, out var k) ? k : key, groups);

	/// <summary>
	/// Dashes, spaces, plus signs and underscores are dropped and letters taken in upper case; the
	/// rest must be a code of the type's length over the alphabet.
	/// </summary>
	public bool TryParse(string s, out string key)
	{
		key = null;
		if (string.IsNullOrEmpty(s))
		{
			return false;
		}
		var value = AlphaCode.Parse(s).ToUpperInvariant();
		if (value.Length != length || value.Any(c => !(c is >= 'A' and <= 'Z' or >= '2' and <= '7')))
		{
			return false;
		}
		key = value;
		return true;
	}
}
