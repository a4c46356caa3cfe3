/*
 * Generates prefixed random signing secrets and computes HMAC-SHA256 signatures over a timestamp
 * and payload.
 */
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace Melsano.Signer.Site.Services
{
	public static class WebhookSignature
	{
		public const string SecretPrefix = "whsec_";

		public static string GenerateSecret()
		{
			byte[] bytes = RandomNumberGenerator.GetBytes(32);
			// 32 random bytes give 44 Base64 characters with one '=' pad. Trimming the pad and
			// swapping '+' and '/' leaves 43 URL-safe characters after the prefix.
			string encoded = Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
			return WebhookSignature.SecretPrefix + encoded;
		}

		public static string Compute(string secret, string payload, DateTimeOffset timestamp)
		{
			string ts = timestamp.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
			var toSign = Encoding.UTF8.GetBytes($"{ts}.{payload}");
			var key = Encoding.UTF8.GetBytes(secret);
			byte[] hash = HMACSHA256.HashData(key, toSign);
			// The result has the form t=<unix seconds>,v1=<64 lowercase hex digits>. It signs the
			// text "<seconds>.<payload>", using the UTF-8 bytes of the secret as the key.
			return $"t={ts},v1={Convert.ToHexString(hash).ToLowerInvariant()}";
		}
	}
}
