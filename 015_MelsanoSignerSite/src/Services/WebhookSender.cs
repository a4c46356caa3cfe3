/*
 * Delivers a webhook as an HTTP POST of a JSON payload. SendAsync builds the request with the
 * webhook's authentication header, event id and attempt number, and sends it with a per-call
 * timeout. It reads at most 64 KiB of the response body and reports the status, reason phrase,
 * body text and whether the body was cut. Statuses outside 2xx do not throw here; callers check
 * WebhookSendResult.IsSuccess.
 */
using System;
using System.Buffers;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes.Json;

namespace Melsano.Signer.Site.Services
{
	public class WebhookSendOptions
	{
		public Guid EventId { get; init; }
		/// <summary>
		/// When not set, Attempt defaults to 1 and Timeout defaults to LegacyTimeout, which is 100
		/// seconds.
		/// </summary>
		public int Attempt { get; init; } = 1;
		public TimeSpan Timeout { get; init; } = WebhookSender.LegacyTimeout;
	}

	public class WebhookSendResult
	{
		public HttpStatusCode StatusCode { get; init; }
		public string ReasonPhrase { get; init; }
		public string ResponseContent { get; init; }
		public bool IsResponseTruncated { get; init; }

		/// <summary>
		/// Success means a status from 200 to 299 inclusive, so 204 counts and 301 does not.
		/// </summary>
		public bool IsSuccess => (int)this.StatusCode >= 200 && (int)this.StatusCode <= 299;
	}

	public class WebhookSender : IWebhookSender
	{
		private readonly IHttpClientFactory clientFactory;

		public const string EventIdHeader = "X-Signer-Event-Id";
		public const string AttemptHeader = "X-Signer-Attempt";
		public const string SignatureHeader = "X-Signer-Signature";

		public static readonly TimeSpan LegacyTimeout = TimeSpan.FromSeconds(100);
		public const int MaxResponseBytes = 64 * 1024;

		public WebhookSender(IHttpClientFactory clientFactory)
		{
			this.clientFactory = clientFactory;
		}

		private static HttpRequestMessage buildRequest(WebhookJson webhookSettings, string payload, WebhookSendOptions options)
		{
			var request = new HttpRequestMessage(HttpMethod.Post, webhookSettings.Url);
			// Authentication types not listed add no authentication header. The token is sent
			// exactly as stored, including as the Basic parameter.
			switch (webhookSettings.AuthType) {
				case WebhookAuthenticationTypes.Basic:
					request.Headers.Authorization = new AuthenticationHeaderValue("Basic", webhookSettings.Token);
					break;
				case WebhookAuthenticationTypes.Bearer:
					request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", webhookSettings.Token);
					break;
				case WebhookAuthenticationTypes.ApiKey:
					request.Headers.Add("X-Api-Key", webhookSettings.Token);
					break;
				case WebhookAuthenticationTypes.HmacSignature:
					// The signature covers the exact payload string that becomes the body, using
					// the current UTC time, so the signed text matches what is sent.
					request.Headers.Add(WebhookSender.SignatureHeader, WebhookSignature.Compute(webhookSettings.Token, payload, DateTimeOffset.UtcNow));
					break;
			}

			request.Headers.Add(WebhookSender.EventIdHeader, options.EventId.ToString());
			request.Headers.Add(WebhookSender.AttemptHeader, options.Attempt.ToString(System.Globalization.CultureInfo.InvariantCulture));

			request.Content = new StringContent(payload, Encoding.UTF8, "application/json");
			return request;
		}

		public async Task<WebhookSendResult> SendAsync(
			WebhookJson webhook,
			WebhookTypes type,
			string payload,
			WebhookSendOptions options,
			CancellationToken ct)
		{
			using HttpRequestMessage request = buildRequest(webhook, payload, options);

			var client = this.clientFactory.CreateClient();
			// Each call gets its own client from the factory, so setting Timeout here affects only
			// this send.
			client.Timeout = options.Timeout;

			// ResponseHeadersRead so we stop reading at the cap instead of buffering the whole body.
			using HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct);
			var (content, isTruncated) = await readStartAsync(response.Content, ct);
			return new WebhookSendResult
			{
				StatusCode = response.StatusCode,
				ReasonPhrase = response.ReasonPhrase,
				ResponseContent = content,
				IsResponseTruncated = isTruncated
			};
		}

		private static async Task<(string Content, bool IsTruncated)> readStartAsync(HttpContent content, CancellationToken ct)
		{
			using Stream stream = await content.ReadAsStreamAsync(ct);
			// The buffer holds one byte beyond the cap so truncation can be detected. A
			// 65,536-byte body fills 65,536 bytes and is not truncated. A longer body fills all
			// 65,537 bytes and is marked truncated, and only the first 65,536 bytes are decoded.
			var buffer = new byte[WebhookSender.MaxResponseBytes + 1];
			int read = 0;
			while (read < buffer.Length) {
				// The read loops because one ReadAsync call may return fewer bytes than requested;
				// a return of 0 means the stream has ended.
				int n = await stream.ReadAsync(buffer.AsMemory(read, buffer.Length - read), ct);
				if (n == 0) {
					break;
				}
				read += n;
			}
			bool isTruncated = read > WebhookSender.MaxResponseBytes;
			return (Encoding.UTF8.GetString(buffer, 0, Math.Min(read, WebhookSender.MaxResponseBytes)), isTruncated);
		}
	}
}
