/*
 * Checks the webhook path end to end: settings saved through the settings controller, a pending
 * notification made for an issued order, and SendWebhookNotificationJob posting it to an
 * HttpListener on a free loopback port. The listener answers its first request with 500 and later
 * ones with 200. So the first job run fails and is logged with the response body, and the second
 * succeeds. Each step runs in its own DI scope, so the notification must be saved before the job
 * reads it.
 */
using System.Net;
using System.Net.Sockets;
using Hangfire;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Webhooks;
using Melsano.Amplia.Site.Controllers;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Jobs;
using Melsano.Amplia.Site.Services;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace Amplia.Tests;

/// <summary>
/// Webhook settings (api/settings/webhook-settings), the notification sent by SendWebhookNotificationJob
/// to a receiver on this machine, and its log (api/webhook-notifications).
/// </summary>
public sealed class WebhookTests : AmpliaHostTests
{
    [Fact]
    public async Task IssuedOrderIsNotifiedToTheSubscriptionsWebhookAndAFailedAttemptIsLogged()
    {
        int port;
        HttpListener receiver;
        // Another process can take the probed port before the listener binds it: then another port is probed
        // (a listener that failed to start is disposed).
        while (true)
        {
            // Port 0 lets the system pick a free port; the probe is stopped at once so the
            // HttpListener can bind the same number.
            using (var probe = new TcpListener(IPAddress.Loopback, 0)) { probe.Start(); port = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop(); }
            receiver = new HttpListener { Prefixes = { $"http://127.0.0.1:{port}/" } };
            try { receiver.Start(); break; } catch (HttpListenerException) { }
        }
        // The receiver is assigned inside the loop, so it is disposed through this second
        // variable.
        using var disposeReceiver = receiver;
        var received = new List<(string apiKey, JObject body)>();
        _ = Task.Run(async () =>
        {
            while (receiver.IsListening)
            {
                var ctx = await receiver.GetContextAsync();
                received.Add((ctx.Request.Headers["X-Api-Key"]!, JObject.Parse(await new StreamReader(ctx.Request.InputStream).ReadToEndAsync())));
                // Count is 1 right after the first request is added, so only that one gets 500;
                // the second, with Count 2, gets 200.
                ctx.Response.StatusCode = received.Count == 1 ? 500 : 200;
                await ctx.Response.OutputStream.WriteAsync("busy"u8.ToArray());
                ctx.Response.Close();
            }
        });
        var ca = await seedCAAsync("Issuing");
        Guid notificationId;
        using (var scope = host.Services.CreateScope())
        {
            var settings = controller<SettingsController>(scope);
            await settings.UpdateWebhookSettings(new WebhookSettingsModel { Url = $"http://127.0.0.1:{port}/hook", AuthType = WebhookAuthenticationTypes.ApiKey, Secret = "s3cr3t", Enabled = true });
            Assert.Equal($"http://127.0.0.1:{port}/hook", (await settings.GetWebhookSettings()).Url);

            var order = await controller<PkiBrazilOrdersController>(scope).Create(new CreateOrderRequest2<PkiBrazilCertificateParameters>
            {
                CAId = ca.Id, Kind = CertificateKinds.PublicKey, ValidityEnd = DateTimeOffset.Now.AddDays(30), Parameters = new() { Name = "Ana", Cpf = "52998224725" },
            });
            // As the issue of the order's certificate (behind the licence) records its notification.
            var repository = scope.ServiceProvider.GetRequiredService<EntitiesRepository>();
            // Saved here because the job runs in another scope and loads the notification by its
            // id.
            var notification = await scope.ServiceProvider.GetRequiredService<WebhookService>().CreatePendingNotificationIfNeededAsync(WebhookEventTypes.CertificateIssued, await repository.GetRequiredOrderAsync(order.Id));
            await repository.SaveChangesAsync();
            notificationId = notification!.Id;
        }

        async Task sendAsync()
        {
            using var scope = host.Services.CreateScope();
            await scope.ServiceProvider.GetRequiredService<SendWebhookNotificationJob>().RunAsync(notificationId, JobCancellationToken.Null);
        }
        // The 500 reply makes this first run throw; the test accepts any exception type.
        await Assert.ThrowsAnyAsync<Exception>(sendAsync);
        using (var scope = host.Services.CreateScope())
        {
            var logs = controller<WebhookLogsController>(scope);
            var logged = await logs.ListWebhookNotifications(new Melsano.Spa.Api.PaginatedSearchParams());
            Assert.Equal(1, logged.TotalCount);
            // The logged response is the body the receiver wrote on the failed attempt.
            var response = (JsonResult)await logs.GetWebhookNotificationsResponse(notificationId);
            Assert.Equal("busy", response.Value);
        }
        await sendAsync();

        var sent = await dbAsync(db => db.Set<WebhookNotification>().SingleAsync());
        // Two attempts, the failed one and this successful one; the last recorded status is this
        // one's 200.
        Assert.Equal((true, 2, 200), (sent.Notified, sent.Attempts, sent.LastResponseStatusCodeOrNull));
        // Index 1 is the second request, the one answered with 200; its X-Api-Key header carries
        // the secret from the settings.
        Assert.Equal("s3cr3t", received[1].apiKey);
        Assert.Contains("52998224725", received[1].body.ToString());
        receiver.Stop();
    }
}
