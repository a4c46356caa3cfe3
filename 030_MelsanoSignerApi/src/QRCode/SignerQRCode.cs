/*
 * Builds and reads QR code URIs whose custom scheme carries an action plus Base64 Guid bytes in
 * the query. Create methods fill a dictionary and pass it to createCommonUri, which picks the
 * scheme from the endpoint and keeps only its authority. Parse reverses this: it checks the
 * scheme, splits the query with parseQueryParameters, dispatches on the action and rebuilds an
 * http or https web URI on the same authority; TryParse turns any thrown exception into false.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Signer.Api.QRCode
{
	public static class SignerQRCode
	{
		/// <summary>
		/// The unencrypted scheme appends a 'u'; createCommonUri uses it for any non-https
		/// endpoint, and Parse maps it back to http.
		/// </summary>
		static readonly string signerScheme = "sgnr";
		static readonly string signerSchemeUnencrypted = $"{signerScheme}u";

		/// <summary>
		/// Keys are matched case-sensitively, since parseQueryParameters uses the default
		/// Dictionary comparer.
		/// </summary>
		static readonly string actionQueryKey = "a";
		static readonly string flowActionIdQueryKey = "f";
		static readonly string documentQueryKey = "d";
		static readonly string ruleUserIdQueryKey = "r";
		static readonly string ticketQueryKey = "t";
		static readonly string ticketIdQueryKey = "i";

		/// <summary>
		/// Action values are compared ignoring case but as whole strings, so 's' never matches
		/// 's2'.
		/// </summary>
		static readonly string signatureActionQueryValue = "s";
		static readonly string privateSignatureActionQueryValue = "p";
		static readonly string accessActionQueryValue = "a";
		static readonly string signatureActionQueryValueV2 = "s2";

		/// <summary>
		/// Tries to parse the code as a valid QR code URI for Signer software. Returns true on success and false on failure, with the cause on the out ex.
		/// </summary>
		/// <param name="code"></param>
		/// <param name="data"></param>
		/// <param name="ex"></param>
		/// <returns></returns>
		public static bool TryParse(string code, out QRCodeData data, out Exception ex)
		{
			data = null;
			ex = null;

			try
			{
				// Catching everything matters: besides SignerQRCodeException, Parse can throw
				// FormatException from Convert.FromBase64String, or ArgumentException from the
				// Guid constructor when decoded bytes are not 16 long; data then stays null.
				data = Parse(code);
				return true;
			}
			catch (Exception caught)
			{
				ex = caught;
			}
			return false;
		}

		/// <summary>
		/// Tries to parse the code as a valid QR code URI for Signer software.
		/// </summary>
		/// <param name="code"></param>
		/// <param name="data"></param>
		/// <returns></returns>
		public static bool TryParse(string code, out QRCodeData data)
		{
			return TryParse(code, out data, out var ex);
		}

		/// <summary>
		/// Parses a Signer QRCode URI and returns parameters data
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		public static QRCodeData Parse(string code)
		{
			// A null, relative or malformed code fails here with BadUri.
			if (!Uri.TryCreate(code, UriKind.Absolute, out var uri))
			{
				throw new SignerQRCodeException($"Code is not a valid URI: {code}", QRCodeErrors.BadUri);
			}

			if (!uri.Scheme.Equals(signerScheme, StringComparison.OrdinalIgnoreCase) &&
				!uri.Scheme.Equals(signerSchemeUnencrypted, StringComparison.OrdinalIgnoreCase))
			{
				throw new SignerQRCodeException($"URI scheme not valid: {uri.Scheme}", QRCodeErrors.BadScheme);
			}

			var httpScheme = uri.Scheme.Equals(signerScheme, StringComparison.OrdinalIgnoreCase) ? Uri.UriSchemeHttps : Uri.UriSchemeHttp;

			var queryParams = parseQueryParameters(uri);

			// Reached with no query at all, or with 'a=' and no value, since the parser drops
			// empty parts.
			if (!queryParams.TryGetValue(actionQueryKey, out var action))
			{
				throw new SignerQRCodeException($"No action on URI: {uri.AbsoluteUri}", QRCodeErrors.BadQueryParameter);
			}

			if (action.Equals(signatureActionQueryValue, StringComparison.OrdinalIgnoreCase))
			{
				return parsePublicSignature(uri, httpScheme, queryParams);
			}
			else if (action.Equals(signatureActionQueryValueV2, StringComparison.OrdinalIgnoreCase))
			{
				return parsePublicSignatureV2(uri, httpScheme, queryParams);
			}
			else if (action.Equals(privateSignatureActionQueryValue, StringComparison.OrdinalIgnoreCase))
			{
				// The private action carries the document id as Base64 of its 16 bytes, whereas
				// public actions pass the document key as plain text.
				if (!queryParams.TryGetValue(documentQueryKey, out var documentBase64))
				{
					throw new SignerQRCodeException($"Mandatory document Id parameter not present on URI: {uri.AbsoluteUri}", QRCodeErrors.BadQueryParameter);
				}

				var documentId = new Guid(Convert.FromBase64String(documentBase64));

				return new QRCodeSignatureData
				{
					Authority = uri.Authority,
					DocumentId = documentId,
					Uri = new Uri($"{httpScheme}://{uri.Authority}/private/document/{documentId}/sign"),
				};
			}
			else if (action.Equals(accessActionQueryValue, StringComparison.OrdinalIgnoreCase))
			{
				return new QRCodeAccessData
				{
					Authority = uri.Authority,
					Uri = new Uri(httpScheme + "://" + uri.Authority + "/private"),
				};
			}

			throw new SignerQRCodeException("Unknown action value: " + action, QRCodeErrors.UnknownAction);
		}

		/// <summary>
		/// Handles action 's': d and f are mandatory and r is optional; f and r hold Base64 Guid
		/// bytes. The web URI ends /sign/{flowActionId}, with ?ruleUserId= only when r is present.
		/// </summary>
		static QRCodePublicSignatureData parsePublicSignature(Uri uri, string httpScheme, Dictionary<string, string> parameters)
		{
			if (!parameters.TryGetValue(documentQueryKey, out var documentKey))
			{
				throw new SignerQRCodeException($"Mandatory document key parameter not present on URI: {uri.AbsoluteUri}", QRCodeErrors.BadQueryParameter);
			}

			if (!parameters.TryGetValue(flowActionIdQueryKey, out var flowActionBase64))
			{
				throw new SignerQRCodeException($"Mandatory flow Id parameter not present on URI: {uri.AbsoluteUri}", QRCodeErrors.BadQueryParameter);
			}
			var flowActionId = new Guid(Convert.FromBase64String(flowActionBase64));

			Guid? ruleUserId = null;

			if (parameters.TryGetValue(ruleUserIdQueryKey, out var ruleUserBase64))
			{
				ruleUserId = new Guid(Convert.FromBase64String(ruleUserBase64));
			}

			return new QRCodePublicSignatureData
			{
				Authority = uri.Authority,
				DocumentKey = documentKey,
				FlowActionId = flowActionId,
				RuleUserId = ruleUserId,
				Uri = new Uri($"{httpScheme}://{uri.Authority}/document/{documentKey}/sign/{flowActionId}{(ruleUserId.HasValue ? $"?ruleUserId={ruleUserId.Value}" : string.Empty)}")
			};
		}

		/// <summary>
		/// Handles action 's2': d is mandatory and at least one of t, as plain text, or i, as a
		/// Base64 Guid, must be present.
		/// </summary>
		static QRCodePublicSignatureDataV2 parsePublicSignatureV2(Uri uri, string httpScheme, Dictionary<string, string> parameters)
		{
			if (!parameters.TryGetValue(documentQueryKey, out var documentKey))
			{
				throw new SignerQRCodeException($"Mandatory document key parameter not present on URI: {uri.AbsoluteUri}", QRCodeErrors.BadQueryParameter);
			}

			parameters.TryGetValue(ticketQueryKey, out var ticket);
			Guid? ticketId = null;

			if (parameters.TryGetValue(ticketIdQueryKey, out var ticketIdBase64))
			{
				ticketId = new Guid(Convert.FromBase64String(ticketIdBase64));
			}

			// i is decoded before this check, so a malformed i throws even when t is present.
			if (ticket == null && !ticketId.HasValue)
			{
				throw new SignerQRCodeException($"No ticket parameters present on URI: {uri.AbsoluteUri}", QRCodeErrors.BadQueryParameter);
			}

			// When both are present, t wins and the URI carries ticket=; otherwise ticketId in
			// hyphenated form. The path has a '/key/' segment that the 's' path lacks.
			return new QRCodePublicSignatureDataV2
			{
				Authority = uri.Authority,
				DocumentKey = documentKey,
				Ticket = ticket,
				TicketId = ticketId,
				Uri = new Uri(httpScheme + "://" + uri.Authority + "/document/key/" + documentKey + "/sign?" + (ticket != null ? "ticket=" + ticket : $"ticketId={ticketId}"))
			};
		}

		/// <summary>
		/// Creates a public signature URI for Signer software to process.
		/// </summary>
		/// <param name="endpoint"></param>
		/// <param name="documentKey"></param>
		/// <param name="flowActionId"></param>
		/// <param name="ruleUserId"></param>
		/// <returns></returns>
		public static string CreatePublicSignatureQRCode(Uri endpoint, string documentKey, Guid flowActionId, Guid? ruleUserId = null)
		{
			// Guids go in as Base64 of ToByteArray, reversed by new Guid(byte[]) in Parse; 16
			// bytes make 24 characters ending in '=='.
			var queryParameters = new Dictionary<string, string>
			{
				[actionQueryKey] = signatureActionQueryValue,
				[documentQueryKey] = documentKey,
				[flowActionIdQueryKey] = Convert.ToBase64String(flowActionId.ToByteArray()),
			};

			if (ruleUserId.HasValue)
			{
				queryParameters.Add(ruleUserIdQueryKey, Convert.ToBase64String(ruleUserId.Value.ToByteArray()));
			}

			return createCommonUri(endpoint, queryParameters).AbsoluteUri;
		}

		/// <summary>
		/// This overload puts a text value under t and the next a Guid under i; Parse accepts
		/// either.
		/// </summary>
		public static string CreatePublicSignatureQRCodeV2(Uri endpoint, string documentKey, string ticket)
		{
			var queryParameters = new Dictionary<string, string>
			{
				[actionQueryKey] = signatureActionQueryValueV2,
				[documentQueryKey] = documentKey,
				[ticketQueryKey] = ticket,
			};

			return createCommonUri(endpoint, queryParameters).AbsoluteUri;
		}

		public static string CreatePublicSignatureQRCodeV2(Uri endpoint, string documentKey, Guid ticketId)
		{
			var queryParameters = new Dictionary<string, string>
			{
				[actionQueryKey] = signatureActionQueryValueV2,
				[documentQueryKey] = documentKey,
				[ticketIdQueryKey] = Convert.ToBase64String(ticketId.ToByteArray()),
			};

			return createCommonUri(endpoint, queryParameters).AbsoluteUri;
		}

		/// <summary>
		/// Creates a private signature URI for Signer software to process.
		/// </summary>
		/// <param name="endpoint"></param>
		/// <param name="documentId"></param>
		/// <returns></returns>
		public static string CreateSignatureQRCode(Uri endpoint, Guid documentId)
		{
			var queryParameters = new Dictionary<string, string>
			{
				[actionQueryKey] = privateSignatureActionQueryValue,
				[documentQueryKey] = Convert.ToBase64String(documentId.ToByteArray()),
			};

			return createCommonUri(endpoint, queryParameters).AbsoluteUri;
		}

		/// <summary>
		/// Creates an URI for the QR code type: Access.
		/// </summary>
		/// <param name="endpoint"></param>
		/// <returns></returns>
		public static string CreateAccessQRCode(Uri endpoint)
		{
			var queryParameters = new Dictionary<string, string>
			{
				[actionQueryKey] = accessActionQueryValue,
			};

			return createCommonUri(endpoint, queryParameters).AbsoluteUri;
		}

		static Uri createCommonUri(Uri endpoint, Dictionary<string, string> queryParameters)
		{
			return new Uri(($"{(endpoint.Scheme.Equals(Uri.UriSchemeHttps, StringComparison.OrdinalIgnoreCase) ? signerScheme : signerSchemeUnencrypted)}://{endpoint.Authority}") + createQueryParametersString(queryParameters));
		}

		/// <summary>
		/// Pairs lacking '=' or with an empty key or value are skipped, and a repeated key keeps
		/// its last value.
		/// </summary>
		static Dictionary<string, string> parseQueryParameters(Uri uri)
		{
			var dict = new Dictionary<string, string>();

			// A query of just '?' counts as empty, so later Substring(1) calls have text.
			if (string.IsNullOrEmpty(uri.Query) || string.IsNullOrEmpty(uri.Query.Substring(1)))
			{
				return dict;
			}

			var parameters = uri.Query.Substring(1).Split('&');

			foreach (var param in parameters)
			{
				// At most two parts keeps Base64 '=' padding in the value: 'f=AAAA==' splits into
				// 'f' and 'AAAA=='.
				var pair = param.Split(new char[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);

				if (pair.Length == 2)
				{
					// UnescapeDataString undoes percent-encoding but leaves '+' alone, which
					// Base64 values contain.
					dict[pair[0]] = Uri.UnescapeDataString(pair[1]);
				}
			}

			return dict;
		}

		/// <summary>
		/// Joins key=value pairs with '&amp;' after a leading '?'; values are escaped only when
		/// uriEscapedValues is true, which createCommonUri never passes.
		/// </summary>
		static string createQueryParametersString(Dictionary<string, string> parameters, bool uriEscapedValues = false)
		{
			var builder = new List<string>();
			foreach (var kv in parameters.Keys)
			{
				builder.Add($"{kv}={(uriEscapedValues ? Uri.EscapeDataString(parameters[kv]) : parameters[kv])}");
			}
			return "?" + string.Join("&", builder);
		}
	}
}
