/*
 * Handles the two webhook calls from Meta. The verification handshake returns the challenge only
 * when the verify token matches the configured WebhookToken. Event delivery checks the body's
 * HMAC-SHA256 signature against AppSecret, then deserializes the JSON into a WhatsAppWebhookModel.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Melsano.Commons.Whatsapp.Models;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.Whatsapp;

public class MetaWebhookValidationService
{
	private readonly IOptions<WhatsappOptions> options;

	public MetaWebhookValidationService(IOptions<WhatsappOptions> options)
	{
		this.options = options;
	}

	public Task<int> VerifyWebhookEndpoint(string query)
	{
		// Splits a query like "?hub.verify_token=x&hub.challenge=42" into pairs without
		// URL-decoding; a pair without '=' throws IndexOutOfRangeException and a repeated key
		// throws ArgumentException.
		var pairs = query.Replace("?", "").Split('&').ToDictionary(p => p.Split('=')[0], p => p.Split('=')[1]);
		var challenge = int.Parse(pairs["hub.challenge"]);
		if (pairs["hub.verify_token"] != options?.Value.WebhookToken) {
			throw new Exception("Invalid token");
		}
		return Task.FromResult(challenge);
	}

	private static string encodeNonAsciiCharacters(string value)
	{
		var sb = new StringBuilder();
		foreach (var c in value)
		{
			if (c > 127)
			{
				// This character is too big for ASCII
				string encodedValue = "\\u" + ((int)c).ToString("x4");
				sb.Append(encodedValue);
			}
			else
			{
				sb.Append(c);
			}
		}
		return sb.ToString();
	}

	public WhatsAppWebhookModel ValidateWebhookSignature(string body, string signature)
	{
		var appSecret = options?.Value.AppSecret;
		// With no AppSecret set, no signature check runs and any body is deserialized.
		if (!string.IsNullOrEmpty(appSecret)) {
			using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(appSecret)))
			{
				var hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(encodeNonAsciiCharacters(body)));
				var expectedSignature = "sha256=" + BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
				if (!fixedTimeEquals(expectedSignature, signature))
				{
					throw new Exception("Invalid signature");
				}
			}
		}
		return JsonConvert.DeserializeObject<WhatsAppWebhookModel>(body);
	}

	/// <summary>
	/// Compares every character even after a mismatch, so the time taken does not depend on where
	/// the strings first differ; only a length difference returns early.
	/// </summary>
	private static bool fixedTimeEquals(string expected, string? actual)
	{
		if (actual is null || actual.Length != expected.Length)
		{
			return false;
		}
		var diff = 0;
		for (var i = 0; i < expected.Length; i++)
		{
			diff |= expected[i] ^ actual[i];
		}
		return diff == 0;
	}
}
