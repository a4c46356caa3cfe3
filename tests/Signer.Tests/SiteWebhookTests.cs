/*
 * Checks one HMAC-signed delivery by WebhookSender to an HttpListener on a free loopback port.
 * SendAsync is started but not awaited until the listener has taken the request, read its body and
 * headers, and answered with 204. The test then recomputes the signature header from the secret,
 * the header's own timestamp and the payload.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Webhook delivery: the payload is posted to the organization's URL with the event id, attempt
/// and (for HMAC webhooks) a signature of timestamp and payload under the webhook's secret.
/// </summary>
public class SiteWebhookTests
{
    [Fact]
    public async Task DeliveryIsSignedWithTheWebhookSecret()
    {
        // Port 0 lets the operating system choose a free port, which is then released for
        // HttpListener to use.
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/hooks/");
        listener.Start();

        // The generated secret serves both as the webhook's token and as the HMAC key in the check
        // below.
        var secret = WebhookSignature.GenerateSecret();
        var webhook = new WebhookJson { Url = $"http://127.0.0.1:{port}/hooks/", AuthType = WebhookAuthenticationTypes.HmacSignature, Token = secret };
        var sender = new WebhookSender(new ServiceCollection().AddHttpClient().BuildServiceProvider().GetRequiredService<IHttpClientFactory>());
        var eventId = Guid.NewGuid();
        const string payload = "{\"type\":\"DocumentConcluded\"}";

        // Attempt 2 is passed so the attempt header can be seen to carry the given number.
        var sending = sender.SendAsync(webhook, WebhookTypes.DocumentConcluded, payload, new WebhookSendOptions { EventId = eventId, Attempt = 2 }, default);
        var context = await listener.GetContextAsync();
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        var signature = context.Request.Headers[WebhookSender.SignatureHeader]!;
        // A 204 with no body must count as a successful delivery.
        context.Response.StatusCode = 204;
        context.Response.Close();
        var result = await sending;

        Assert.True(result.IsSuccess);
        Assert.Equal(payload, body);
        Assert.Equal(eventId.ToString(), context.Request.Headers[WebhookSender.EventIdHeader]);
        Assert.Equal("2", context.Request.Headers[WebhookSender.AttemptHeader]);
        // The header has the form t=timestamp,v1=hex. The timestamp is cut from the first part and
        // reused, since the test cannot know it in advance.
        var ts = signature.Split(',')[0]["t=".Length..];
        // The signed text is the timestamp, a dot, then the raw payload. It is hashed with
        // HMAC-SHA256 keyed by the secret's UTF-8 bytes and written as lowercase hex.
        var expected = Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(ts + "." + payload))).ToLowerInvariant();
        Assert.Equal($"t={ts},v1={expected}", signature);
    }
}
