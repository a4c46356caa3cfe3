using System;
using System.Collections.Generic;
using Melsano.CrossAuthenticator.Models;

namespace Melsano.CrossAuthenticator.QRCode
{
	public class OtpQRCode
	{
		static readonly string otpScheme = "otpauth";
		static readonly string totp = "totp";
		static readonly string hotp = "hotp";
		static readonly string secretQueryParam = "secret";
		static readonly string counterQueryParam = "counter";
		static readonly string issuerQueryParam = "issuer";
		static readonly string algorithmQueryParam = "algorithm";
		static readonly string digitsQueryParam = "digits";
		static readonly string periodQueryParam = "period";

		/// <summary>
		/// Type of the OTP token
		/// </summary>
		public OtpTypes Type { get; set; }

		/// <summary>
		/// The account identifier that this token is linked to (e.g. username).
		/// </summary>
		public string User { get; set; }

		/// <summary>
		/// The service or organization that the token is issued by.
		/// </summary>
		public string Issuer { get; set; }

		/// <summary>
		/// The base32-encoded OATH token seed.
		/// </summary>
		public string Secret { get; set; }

		/// <summary>
		/// The algorithm string, valid values include SHA1, SHA256, and SHA512
		/// </summary>
		public string Algorithm { get; set; }

		/// <summary>
		/// The initial counter value for the HMAC calculation.
		/// This is required for HOTP and must be left as `null` for TOTP.
		/// </summary>
		public int? Counter { get; set; }

		/// <summary>
		/// Default to 6 digits, if specified it should be the number of digits of every token generated
		/// </summary>
		public int? Digits { get; set; }

		/// <summary>
		/// Duration to be used in a certain provided algorythm. In TOTP is the default number of seconds of every token
		/// </summary>
		public int? Period { get; set; }

		public static bool TryParse(string code, out OtpQRCode data)
		{
			// Discards the failure reason; use the three-argument overload to see why parsing
			// failed.
			return TryParse(code, out data, out Exception qEx);
		}

		/// <summary>
		/// Never throws. Any exception from Parse, not only OtpQRCodeException, is returned in qEx
		/// and data stays null.
		/// </summary>
		public static bool TryParse(string code, out OtpQRCode data, out Exception qEx)
		{
			data = null;
			qEx = null;
			try
			{
				data = Parse(code);
				return true;
			}
			catch (Exception ex)
			{
				qEx = ex;
			}
			return false;
		}

		public static OtpQRCode Parse(string code)
		{
			// try create an appropriate URI
			if (!Uri.TryCreate(code, UriKind.Absolute, out Uri uri))
				throw new OtpQRCodeException("Not a valid URI: " + code, OtpQRCodeErrors.BadUri);

			if (!uri.Scheme.Equals(OtpQRCode.otpScheme, StringComparison.OrdinalIgnoreCase))
				throw new OtpQRCodeException("Unknown URI scheme: " + uri.Scheme, OtpQRCodeErrors.BadScheme);

			// The host part picks the type: totp or hotp, ignoring case. Anything else throws
			// UnknownType.
			var token = new OtpQRCode();

			// get the type
			if (uri.Authority.Equals(OtpQRCode.totp, StringComparison.OrdinalIgnoreCase))
			{
				token.Type = OtpTypes.Totp;
			}
			else if (uri.Authority.Equals(OtpQRCode.hotp, StringComparison.OrdinalIgnoreCase))
			{
				token.Type = OtpTypes.Hotp;
			}
			else
			{
				throw new OtpQRCodeException("Unknown OTP type: " + uri.Authority, OtpQRCodeErrors.UnknownType);
			}

			// get the label (e.g. issuer:user)
			if (uri.LocalPath.Length > 1)
			{
				// The leading slash is dropped and escapes are decoded before splitting, so %3A
				// also acts as the separator. Only the first colon splits, e.g. "Issuer:a:b" gives
				// issuer Issuer and user a:b.
				var label = Uri.UnescapeDataString(uri.LocalPath.Substring(1)).Trim();
				if (label.Contains(":"))
				{
					token.Issuer = label.Substring(0, label.IndexOf(':')).Trim();
					label = label.Substring(label.IndexOf(':') + 1).Trim();
				}
				token.User = label;
			}
			else
			{
				// A path that is empty or only "/" counts as a missing label.
				throw new OtpQRCodeException("Missing LABEL parameter: " + code, OtpQRCodeErrors.MissingParameter);
			}

			// parse the query string
			var args = OtpQRCode.parseQueryParameters(uri);

			// get the required secret
			if (args.TryGetValue(OtpQRCode.secretQueryParam, out var secret))
			{
				// The secret is stored as given. It is not decoded or checked here.
				token.Secret = secret;
			}
			else
			{
				throw new OtpQRCodeException("Missing SECRET parameter: " + code, OtpQRCodeErrors.MissingParameter);
			}

			// get the algorithm if provided
			if (args.TryGetValue(OtpQRCode.algorithmQueryParam, out var algorithm))
			{
				// The name is not validated here. An unknown name throws later in
				// ResolveAlgorithm.
				token.Algorithm = algorithm;
			}

			// get the issuer
			if (args.TryGetValue(OtpQRCode.issuerQueryParam, out var issuer))
			{
				// Ordinal, case-sensitive comparison; the label side was trimmed, the parameter
				// was not. The parameter is kept when it matches or when the label had no issuer.
				if (token.Issuer != null && token.Issuer != issuer)    // label issuer and issuer parameter should be equal
					throw new OtpQRCodeException("Duplicated mismatch ISSUER parameters: " + code, OtpQRCodeErrors.MismatchParameters);
				token.Issuer = issuer;
			}

			// get the number of digits of the token (optional, defaults to 6)
			if (args.TryGetValue(OtpQRCode.digitsQueryParam, out string strDigits) && int.TryParse(strDigits, out int digits))
			{
				// For digits, period and counter, non-numeric values are ignored and leave the
				// field null, and numeric values are not range-checked.
				token.Digits = digits;
			}

			// get the period
			if (args.TryGetValue(OtpQRCode.periodQueryParam, out var strPeriod) && int.TryParse(strPeriod, out var period))
			{
				token.Period = period;
			}

			// get the counter
			if (args.TryGetValue(OtpQRCode.counterQueryParam, out var strCounter) && int.TryParse(strCounter, out var counter))
			{
				// Parsed as int, so counters beyond int range are dropped like non-numeric ones.
				token.Counter = counter;
			}

			return token;
		}

		/// <summary>
		/// Keys match ignoring case and a repeated key keeps its last value. Pairs with no '=' or
		/// an empty side are skipped. Only values are unescaped.
		/// </summary>
		static Dictionary<string, string> parseQueryParameters(Uri uri)
		{
			// get the query parameters
			var collection = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			// Query includes the leading '?', so a lone '?' counts as empty.
			if (string.IsNullOrEmpty(uri.Query) || string.IsNullOrEmpty(uri.Query.Substring(1)))
				return collection;

			var pairs = uri.Query.Substring(1).Split(new[] { '&' });
			foreach (var pair in pairs)
			{
				// Splits at the first '=' only, so a value may itself contain '='.
				var parts = pair.Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length == 2)
				{
					collection[parts[0]] = Uri.UnescapeDataString(parts[1]);
				}
			}

			return collection;
		}
	}
}
