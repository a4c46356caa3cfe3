using System.Collections;
using Melsano.Amplia.Api;

namespace Melsano.Psc.Site;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Melsano.Pki;
using Melsano.Psc.Api.ManagedCertificates;
using Melsano.Psc.Api.PendingSignatures;
using Melsano.Spa.Engine;
using Melsano.Spa.Api;
using Melsano.Psc.Api.Users;
using Melsano.Psc.Api;
using Melsano.Psc.Api.CertificateNotifications;
using Melsano.Amplia.Api.ManagedCertificates;
using PendingSignatureModel = Melsano.Amplia.Api.ManagedCertificates.PendingSignatureModel;
using PendingSignatureDocumentModel = Melsano.Amplia.Api.ManagedCertificates.PendingSignatureDocumentModel;
using Microsoft.AspNetCore.WebUtilities;
using UAParser;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using OpenIddict.Abstractions;
using QRCoder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;

public static class Utils
{
	/// <summary>
	/// Converts the validation errors into a string.
	/// </summary>
	/// <returns>The error messages.</returns>
	/// <param name="errors">The validation errors.</param>
	public static string AggregateErrorMessages(this List<ValidationItem> errors)
	{
		// Aggregate throws on an empty sequence, hence the count check. An empty list yields an
		// empty string.
		if (errors.Count > 0)
		{
			// Messages are joined with CRLF, so errors "a" and "b" give "a\r\nb".
			return (errors
					.ConvertAll(vi => vi.Message)
					.Aggregate((a, b) => a + "\r\n" + b)
					)
				;
		}
		return "";
	}

	/// <summary>
	/// Construir o url para redirecionamento em caso de recusa.
	/// </summary>
	/// <param name="request">The authorization request.</param>
	/// <param name="redirectUrl">The redirect URL.</param>
	/// <returns>The denial redirect URL.</returns>
	public static string BuildDenialRedirectUrl(OpenIddictRequest request, string redirectUrl)
	{
		// The error parameter is always added. State is echoed back only when the request carried
		// one, so the client can match the reply to its request.
		redirectUrl = QueryHelpers.AddQueryString(redirectUrl, "error", "user_denied");
		redirectUrl = request.State != null ? QueryHelpers.AddQueryString(redirectUrl, "state", request.State) : redirectUrl;

		return redirectUrl;
	}

	/// <summary>
	/// Builds a relative URL such as "/oauth/authorize?rid=&lt;guid&gt;&amp;r=true&amp;v=1". The
	/// minimal and theme parameters are appended only when given.
	/// </summary>
	public static string BuildAngularAuthorizationPageUrl(Guid authorizationRequestId, bool? minimalPage = null, string? pageTheme = null)
	{
		var url = "/oauth/authorize";
		// bool.ToString gives "True", so it is lowercased to "true".
		var args = new Dictionary<string, string>
		{
			{"rid", authorizationRequestId.ToString()},
			{"r", true.ToString().ToLowerInvariant()},
			{"v", 1.ToString()}
		};
		if (minimalPage is not null)
		{
			args.Add("minimal", minimalPage.Value.ToString().ToLowerInvariant());
		}
		if (pageTheme is not null)
		{
			// Theme is lowercased, so callers may pass it in any case.
			args.Add("theme", pageTheme.ToLowerInvariant());
		}

		url = QueryHelpers.AddQueryString(url, args);

		return url;
	}

	public static IEnumerable<string> GetScopes()
	{
		// Yields the encoded code of every Scopes member, in enum order.
		var scopes = (IEnumerable<Api.Scopes>)Enum.GetValues(typeof(Api.Scopes));

		return scopes.Select(s => EnumEncoding.GetCode(s));
	}

	/// <summary>
	/// Only SHA-1, SHA-256 and SHA-512 have a mapping. Any other value throws
	/// NotSupportedException.
	/// </summary>
	public static DigestAlgorithms ToPscApiEnum(this Amplia.Api.DigestAlgorithms alg)
	{
		return alg switch
		{
			Amplia.Api.DigestAlgorithms.SHA1 => DigestAlgorithms.SHA1,
			Amplia.Api.DigestAlgorithms.SHA256 => DigestAlgorithms.SHA256,
			Amplia.Api.DigestAlgorithms.SHA512 => DigestAlgorithms.SHA512,
			_ => throw new NotSupportedException($"Unsupported Digest Algorithm: {alg}")
		};
	}

	/// <summary>
	/// Maps the four SHA variants. Any other algorithm throws NotSupportedException.
	/// </summary>
	public static Amplia.Api.DigestAlgorithms ToAmpliaApiEnum(this DigestAlgorithm alg)
	{
		if (alg.Equals(DigestAlgorithm.SHA1)) return Amplia.Api.DigestAlgorithms.SHA1;
		if (alg.Equals(DigestAlgorithm.SHA256)) return Amplia.Api.DigestAlgorithms.SHA256;
		if (alg.Equals(DigestAlgorithm.SHA384)) return Amplia.Api.DigestAlgorithms.SHA384;
		if (alg.Equals(DigestAlgorithm.SHA512)) return Amplia.Api.DigestAlgorithms.SHA512;

		throw new NotSupportedException($"Unsupported Digest Algorithm: {alg}");
	}

	/// <summary>
	/// Returns byteLength cryptographically random bytes as Base64. The default of 32 bytes gives a
	/// 44-character string, and 0 gives an empty string.
	/// </summary>
	public static string GetRandomBase64String(int byteLength = 32)
	{
		byte[] randomBytes = new byte[byteLength];
		using var csp = RandomNumberGenerator.Create();
		csp.GetBytes(randomBytes);

		return Convert.ToBase64String(randomBytes);
	}

	/// <summary>
	/// Returns a string of a defined length with random numbers.
	/// </summary>
	public static string GetRandomNumbersString(int length)
	{
		var sb = new StringBuilder();
		// Each digit is drawn separately from GetInt32(0, 10), whose upper bound is exclusive, so
		// every digit is uniform and leading zeros are kept. For example, length 6 may give
		// "042917". A length of 0 or less gives an empty string.
		for (int i = 0; i < length; i++)
			sb.Append(RandomNumberGenerator.GetInt32(0, 10).ToString());
		return sb.ToString();
	}

	/// <summary>
	/// Returns a code of hex values as string.
	/// </summary>
	/// <returns>The code string.</returns>
	/// <param name="bytes">Amount of bytes in the output (the string length is double).</param>
	public static string GetCodeString(int bytes = 3)
	{
		// The default of 3 bytes gives 6 uppercase hex characters, e.g. "0A1B2C". BitConverter
		// puts dashes between bytes, which are removed.
		var randomBytes = new byte[bytes];
		using var csp = RandomNumberGenerator.Create();
		csp.GetBytes(randomBytes);

		return BitConverter.ToString(randomBytes).Replace("-", "");
	}

	/// <summary>
	/// Parses a list of values of an Enum. Delimiter is a comma.
	/// Empty list parses all available enum values.
	/// </summary>
	public static List<TEnum> ParseEnumListOrAll<TEnum>(string? list) where TEnum : struct
	{
		// Null or empty selects every enum value. A whitespace-only string goes on to
		// ParseEnumList and yields an empty list.
		if (string.IsNullOrEmpty(list))
		{
			return ((TEnum[])Enum.GetValues(typeof(TEnum))).ToList();
		}
		else
		{
			return ParseEnumList<TEnum>(list);
		}
	}

	/// <summary>
	/// Parses a list of values of an Enum. Delimiter is a comma.
	/// </summary>
	public static List<TEnum> ParseEnumList<TEnum>(string list) where TEnum: struct
	{
		if (list == null) throw new ArgumentNullException(nameof(list));

		// Entries are trimmed, empty ones are dropped, and names match case-insensitively.
		// Duplicates are kept, numeric text is accepted, and an unknown name throws from
		// Enum.Parse.
		return list
			.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
			.Select(f => Enum.Parse<TEnum>(f, true))
			.ToList();
	}

	/// <summary>
	/// Null, or any reason other than the two listed, maps to Unknown.
	/// </summary>
	public static UserDeletionFailures ToUserDeletionFailures(this global::Grant.Id.Client.SignInFailReasons? failReason)
	{
		if (failReason != null)
		{
			switch (failReason.Value)
			{
				case global::Grant.Id.Client.SignInFailReasons.UserCanceled:
					return UserDeletionFailures.UserCanceled;
				case global::Grant.Id.Client.SignInFailReasons.OnlySignatureMaxSignInFails:
					return UserDeletionFailures.OnlySignatureMaxSignInFails;
			}
		}

		return UserDeletionFailures.Unknown;
	}

	/// <summary>
	/// Gets a whole number from a BigInteger using the generic DER representation of a integer number.
	/// </summary>
	public static byte[] GetDerValue(BigInteger bigInt)
	{
		// The library that reads certificates uses the JCA class CertificateSerialNumber to serialize it.
		// This class uses the method toByteArray: https://docs.oracle.com/javase/8/docs/api/java/math/BigInteger.html#toByteArray--
		// which represents the integer. The .Net equivalent function is ToByteArray: https://learn.microsoft.com/pt-br/dotnet/api/system.numerics.biginteger.tobytearray?view=net-7.0
		// Setting isBigEndian to true and isUnsigned to false the function is equivalent to BigInteger.toByteArray.
		return bigInt.ToByteArray(isBigEndian: true, isUnsigned: false);
	}

	/// <summary>
	/// Generate QR code image data
	/// </summary>
	public static byte[] GenerateQrCodeImage(Uri payload) => GenerateQrCodeImage(payload.ToString());

	/// <summary>
	/// ECC level L gives the smallest symbol with the least error correction. GetGraphic(4) renders
	/// 4 pixels per module and returns PNG bytes.
	/// </summary>
	public static byte[] GenerateQrCodeImage(string payload)
	{
		QRCodeGenerator qrGenerator = new QRCodeGenerator();
		QRCodeData qrCodeData = qrGenerator.CreateQrCode(payload, QRCodeGenerator.ECCLevel.L);
		PngByteQRCode qrCode = new(qrCodeData);

		return qrCode.GetGraphic(4);
	}

	/// <summary>
	/// Picks the SHA variant from the digest size in bytes: 20, 32, 48 or 64. Any other length
	/// throws.
	/// </summary>
	public static DigestAlgorithm GetDigestAlgorithmByLength(int byteLength)
	{
		return byteLength switch {
			20 => DigestAlgorithm.SHA1,
			32 => DigestAlgorithm.SHA256,
			48 => DigestAlgorithm.SHA384,
			64 => DigestAlgorithm.SHA512,
			_ => throw new NotSupportedException($"Unsupported hash length: {byteLength}")
		};
	}

	/// <summary>
	/// A null Details list stays null, and null entries inside it become null items. Localized
	/// texts and the document map to null when absent.
	/// </summary>
	public static PendingSignatureData ConvertAmpliaModel(PendingSignatureModel pendingSignature)
	{
		return new PendingSignatureData
		{
			Name = convertAmpliaLocalizedString(pendingSignature.Name),
			Description = convertAmpliaLocalizedString(pendingSignature.Description),
			ExpirationDate = pendingSignature.ExpirationDate,
			IntroductionText = convertAmpliaLocalizedString(pendingSignature.IntroductionText),
			SuccessMessage = convertAmpliaLocalizedString(pendingSignature.SuccessMessage),
			DetailsCard = pendingSignature.Details?.ConvertAll(convertAmpliaDetailsField),
			HashToBeSigned = pendingSignature.ToSignHash.Value,
			Document = convertAmpliaDocument(pendingSignature.Document)
		};
	}

	private static DetailsCardItem? convertAmpliaDetailsField(PendingSignatureDetailsFieldModel? field)
	{
		if (field is null) return null;
		return new DetailsCardItem
		{
			FieldName = convertAmpliaLocalizedString(field.Name),
			FieldValue = convertAmpliaLocalizedString(field.Value)
		};
	}

	private static PendingSignatureDocumentData? convertAmpliaDocument(PendingSignatureDocumentModel? document)
	{
		if (document is null) return null;
		return new PendingSignatureDocumentData
		{
			Content = document.Content,
			ContentType = document.ContentType,
		};
	}

	/// <summary>
	/// Copies the default text and each language. A null resource gives null.
	/// </summary>
	private static Api.LocalizedString? convertAmpliaLocalizedString(Amplia.Api.LocalizedString? resource)
	{
		if (resource is null) return null;
		return new Api.LocalizedString
		{
			Default = resource.Default,
			Portuguese = resource.Portuguese,
			English = resource.English,
			Spanish = resource.Spanish
		};
	}

}
