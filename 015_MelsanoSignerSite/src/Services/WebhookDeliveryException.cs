/*
 * Exception describing a webhook endpoint's HTTP response, carrying the webhook id, URL, reason
 * phrase and response body.
 */
using System;
using System.Net;
using System.Net.Http;

namespace Melsano.Signer.Site.Services
{
	public class WebhookDeliveryException : HttpRequestException
	{
		public Guid WebhookId { get; }
		public string Url { get; }
		public string ReasonPhrase { get; }
		public string ResponseContent { get; }

		/// <summary>
		/// The status code is passed to the base HttpRequestException's StatusCode. For example,
		/// 503 with Service Unavailable gives a message ending in "status code 503 (Service
		/// Unavailable)".
		/// </summary>
		public WebhookDeliveryException(Guid webhookId, string url, HttpStatusCode statusCode, string reasonPhrase, string responseContent)
			: base($"Webhook {webhookId} at {url} responded with status code {(int)statusCode} ({reasonPhrase})", null, statusCode)
		{
			this.WebhookId = webhookId;
			this.Url = url;
			this.ReasonPhrase = reasonPhrase;
			this.ResponseContent = responseContent;
		}
	}
}
