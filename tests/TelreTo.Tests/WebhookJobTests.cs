/*
 * Points the subscription's webhook at a loopback HttpListener, then stores a document with its
 * key. The pending notification is created through WebhookService in one scope and saved, and
 * SendWebhookNotificationJob runs in another scope. The test answers the webhook request itself,
 * so the job finishes only after the response is closed. After that, the stored attempt count and
 * the webhook log are checked.
 */
using System.Net;
using System.Net.Sockets;
using Hangfire;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.ClientAppApi.Settings;
using Melsano.TelreTo.Site.Controllers;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Jobs;
using Melsano.TelreTo.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using WebhookSettingsModel = Melsano.TelreTo.Site.ClientAppApi.Settings.WebhookSettingsModel;

namespace TelreTo.Tests;

/// <summary>
/// Settings and webhooks: the subscription's webhook is set through the settings API; a completed
/// signature leaves a pending notification, which the site's Hangfire job posts to the webhook.
/// </summary>
public class WebhookJobTests : TelreToHostTests
{
    [Fact]
    public async Task Webhook_set_in_the_settings_receives_the_document_event_from_the_job()
    {
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/hook/");
        listener.Start();
        // Starts waiting for the request before anything is sent, so the request is captured
        // whenever the job makes it.
        var received = listener.GetContextAsync();

        using (var scope = host.Services.CreateScope())
        {
            var settings = controller<SubscriptionSettingsController>(scope);
            await settings.UpdateWebhookSettings(new WebhookSettingsModel { Url = $"http://127.0.0.1:{port}/hook/", Enabled = true, AuthType = WebhookAuthenticationTypes.ApiKey, Secret = "s3cret" });
            Assert.True((await settings.GetWebhookSettings()).Current!.Enabled);
        }

        var document = await addAsync(new Document { Id = Guid.NewGuid(), SubscriptionId = subscription.Id, ContentType = "application/pdf", FileName = "a.pdf", SignatureType = SignatureTypes.Pades, DateCreated = DateTimeOffset.UtcNow });
        var key = DocumentKey.Create(subscription.Id, document.Id.ToString("N").ToUpperInvariant());
        key.DocumentId = document.Id;
        await addAsync(key);
        Guid notificationId;
        using (var scope = host.Services.CreateScope())
        {
            var repository = scope.ServiceProvider.GetRequiredService<EntitiesRepository>();
            // CreatePendingNotificationAsync returns a delegate. The delegate is called only after
            // SaveChangesAsync, so the notification row already exists when it runs.
            var enqueue = await scope.ServiceProvider.GetRequiredService<WebhookService>().CreatePendingNotificationAsync(WebhookEventTypes.DocumentSignatureCompleted, await repository.GetRequiredDocumentAsync(document.Id));
            await repository.SaveChangesAsync();
            enqueue();
            // SingleAsync also proves that exactly one notification was created.
            notificationId = (await repository.WebhookNotifications.SingleAsync()).Id;
        }

        using var jobScope = host.Services.CreateScope();
        // The job is started but not awaited, because it is waiting for the webhook's reply, which
        // the test sends only after reading the request.
        var job = jobScope.ServiceProvider.GetRequiredService<SendWebhookNotificationJob>().RunAsync(notificationId, JobCancellationToken.Null);

        // the job's failure, if any, before the webhook's request
        if (await Task.WhenAny(received, job, Task.Delay(TimeSpan.FromSeconds(30))) != received) await job;
        var context = await received;
        Assert.Equal("s3cret", context.Request.Headers["X-Api-Key"]);
        var body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
        Assert.Contains(document.Id.ToString(), body);
        // Closing the response without setting a status sends HttpListener's default 200. That
        // lets the job finish and matches the status recorded in the log.
        context.Response.Close();
        await job;
        var sent = await dbAsync(db => db.WebhookNotifications.SingleAsync(n => n.Id == notificationId));
        // One attempt: the first delivery succeeded.
        Assert.Equal(1, sent.Attempts);
        // the webhook log lists the notification as delivered
        using var logScope = host.Services.CreateScope();
        var logged = Assert.Single((await controller<WebhookLogsController>(logScope).ListWebhookNotifications(new Melsano.Spa.Api.PaginatedSearchParams())).Items);
        // The log entry must carry the notification's id, be marked as notified and record the 200
        // reply.
        Assert.Equal((notificationId, true, 200), (logged.Id, logged.Notified, logged.LastResponseStatusCode));
    }
}
