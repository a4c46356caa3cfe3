using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Signer.Tests;

/// <summary>
/// Queries of the site's data layer that the jobs' answers rest on, on PostgreSQL.
/// </summary>
public class SiteDataTests
{
    [Fact]
    public async Task WebhookUnavailabilityAlertsGoOnUntilTheWebhookIsPausedByThem()
    {
        using var db = SiteDatabaseTests.NewContext("signer_webhook_alerts");
        db.Database.EnsureDeleted();
        db.Database.Migrate();
        var sub = new Subscription { Name = "Org" };
        db.Subscriptions.Add(sub);
        var now = DateTimeOffset.UtcNow;
        Webhook hook(string url, WebhookUnavailabilityAlertLevel level, DateTimeOffset? since, bool paused = false, bool alerts = true)
        {
            var w = new Webhook
            {
                Id = Guid.NewGuid(), Subscription = sub, Url = url, AuthType = WebhookAuthenticationTypes.None, IsPaused = paused,
                UnavailabilityAlertsEnabled = alerts, UnavailableSince = since, UnavailabilityAlertLevel = level, CreationDate = now,
            };
            db.Webhooks.Add(w);
            return w;
        }
        hook("https://a/oneday", WebhookUnavailabilityAlertLevel.OneDay, now.AddDays(-3));
        hook("https://a/twodays", WebhookUnavailabilityAlertLevel.TwoDaysWithoutPausing, now.AddDays(-3));
        hook("https://a/paused-by-alerts", WebhookUnavailabilityAlertLevel.PausedAfterTwoDays, now.AddDays(-3));
        hook("https://a/paused", WebhookUnavailabilityAlertLevel.None, now.AddDays(-3), paused: true);
        hook("https://a/no-alerts", WebhookUnavailabilityAlertLevel.None, now.AddDays(-3), alerts: false);
        hook("https://a/recent", WebhookUnavailabilityAlertLevel.None, now.AddHours(-1));
        var healthy = hook("https://a/healthy", WebhookUnavailabilityAlertLevel.EightHours, null);
        await db.SaveChangesAsync();
        var repository = new WebhookRepository(db);

        var due = await repository.SelectUnavailableForAlertAsync(now.AddHours(-8).UtcDateTime);

        Assert.Equal(["https://a/oneday", "https://a/twodays"], due.Select(w => w.Url).Order().ToArray());

        // Coming back clears the alert level too, so a later outage starts over.
        await repository.MarkAvailableAsync(healthy.Id);
        db.ChangeTracker.Clear();
        Assert.Equal(WebhookUnavailabilityAlertLevel.None, (await db.Webhooks.SingleAsync(w => w.Id == healthy.Id)).UnavailabilityAlertLevel);
    }
}
