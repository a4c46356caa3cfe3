using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Signer.Site.Business.Repositories;

/// <summary>
/// Queries webhook and subscription rows, where "active" means not soft-deleted. Add only stages an
/// insert; the bulk updates below run at once, outside the change tracker and any pending
/// SaveChanges.
/// </summary>
public class WebhookRepository
{
    private readonly AppDbContext dbContext;

    public WebhookRepository(AppDbContext dbContext) {
        this.dbContext = dbContext;
    }

    /// <summary>
    /// Active webhook configurations of the subscription, in creation order.
    /// </summary>
    public Task<List<Webhook>> SelectActiveAsync(Guid subscriptionId) {
        return dbContext.Webhooks
            .AsNoTracking()
            .Where(w => w.SubscriptionId == subscriptionId && !w.IsDeleted)
            .OrderBy(w => w.CreationDateUtc)      // keep the listing order stable
            .ThenBy(w => w.Id)                  //   even between same-timestamp webhooks
            .ToListAsync();
    }

    /// <summary>
    /// Tracked active webhook configuration, or null if it is not found or belongs to another subscription.
    /// </summary>
    public Task<Webhook> SelectActiveForUpdateAsync(Guid subscriptionId, Guid webhookId) {
        // No AsNoTracking here, so edits to the returned entity are written when the caller saves.
        // Matching the subscription too means a webhook id from another subscription yields null.
        return dbContext.Webhooks
            .FirstOrDefaultAsync(w => w.SubscriptionId == subscriptionId && w.Id == webhookId && !w.IsDeleted);
    }

    /// <summary>
    /// Indicates if the subscription has some active webhook configuration.
    /// </summary>
    public Task<bool> AnyActiveAsync(Guid subscriptionId) {
        return dbContext.Webhooks.AnyAsync(w => w.SubscriptionId == subscriptionId && !w.IsDeleted);
    }

    /// <summary>
    /// Indicates if the subscription has some active webhook configuration other than the informed one.
    /// </summary>
    public Task<bool> AnyActiveExceptAsync(Guid subscriptionId, Guid webhookId) {
        // Leaving out the informed id tells whether any would remain once that one no longer
        // counts.
        return dbContext.Webhooks.AnyAsync(w =>
            w.SubscriptionId == subscriptionId && !w.IsDeleted && w.Id != webhookId);
    }

    public Task<int> CountActiveAsync(Guid subscriptionId) {
        return dbContext.Webhooks.CountAsync(w => w.SubscriptionId == subscriptionId && !w.IsDeleted);
    }

    /// <summary>
    /// Only staged; the row is inserted when the caller saves the context.
    /// </summary>
    public void Add(Webhook webhook) {
        dbContext.Webhooks.Add(webhook);
    }

    /// <summary>
    /// Subscriptions still pointing to a legacy webhook settings JSON, one batch at a time (to be called until it
    /// returns an empty list, while migrating the subscriptions to their own webhook configurations).
    /// </summary>
    public Task<List<Guid>> SelectSubscriptionIdsWithLegacySettingsAsync(int skip, int limit) {
        // Ordering by id is required for Skip/Take to page deterministically. A subscription whose
        // pointer has been cleared no longer matches the filter, so skip counts only subscriptions
        // still pointing to legacy settings.
        return dbContext.Subscriptions
            .AsNoTracking()
            .Where(s => s.WebhookSettingsJsonStorageId != null)
            .OrderBy(s => s.Id)                   // make sure the successive batches don't overlap
            .Skip(skip)
            .Take(limit)
            .Select(s => s.Id)
            .ToListAsync();
    }

    /// <summary>
    /// Marks that the subscription owner has been notified about a delivery suspension on that webhook, unless it
    /// was already notified since <paramref name="windowStartUtc"/>, avoiding a flood of mails as long as the
    /// endpoint keeps failing. Returns the number of updated rows (zero if it was already notified).
    /// </summary>
    public Task<int> MarkSuspensionNotifiedAsync(Guid webhookId, DateTime notifiedAtUtc, DateTime windowStartUtc) {
        // The check and the write are a single UPDATE, so two concurrent callers cannot both get 1
        // for the same window; the caller that gets 0 should not send a mail. Example:
        // windowStartUtc is now minus 24h and the last notice was 3h ago, so 0 rows are updated.
        return dbContext.Webhooks
            .Where(w => w.Id == webhookId && (w.SuspensionNotifiedAtUtc == null || w.SuspensionNotifiedAtUtc < windowStartUtc))
            .ExecuteUpdateAsync(setters => setters.SetProperty(w => w.SuspensionNotifiedAtUtc, notifiedAtUtc));
    }

    /// <summary>
    /// Removes the subscription's reference to its (migrated) webhook settings JSON, and adjusts the denormalized
    /// <see cref="Subscription.HasActiveWebhooks"/> flag, all in a single statement to avoid concurrency issues.
    /// </summary>
    public Task ClearLegacySettingsPointerAsync(Guid subscriptionId, bool hasActiveWebhooks) {
        return dbContext.Subscriptions
            .Where(s => s.Id == subscriptionId)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(s => s.WebhookSettingsJsonStorageId, (string)null)
                .SetProperty(s => s.HasActiveWebhooks, hasActiveWebhooks));
    }

    /// <summary>
    /// Sets <see cref="Webhook.UnavailableSinceUtc"/> to the informed moment, if it isn't already informed.
    /// </summary>
    public Task MarkUnavailableSinceAsync(Guid webhookId, DateTime sinceUtc) {
        // The null check keeps the first failure moment, so later failures don't move it forward
        // and the measured downtime keeps growing.
        return dbContext.Webhooks
            .Where(w => w.Id == webhookId && w.UnavailableSinceUtc == null)
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(w => w.UnavailableSinceUtc, sinceUtc));
    }

    /// <summary>
    /// Resets <see cref="Webhook.UnavailableSinceUtc"/> and the unavailability alert level, in a single statement.
    /// </summary>
    public Task MarkAvailableAsync(Guid webhookId) {
        // The filter skips the write when the webhook is already available with no alert, so a
        // delivery to a healthy webhook updates no row.
        string noAlert = WebhookUnavailabilityAlertLevel.None.GetCode();
        return dbContext.Webhooks
            .Where(w => w.Id == webhookId && (w.UnavailableSinceUtc != null || w.UnavailabilityAlertLevelCode != noAlert))
            .ExecuteUpdateAsync(setters => setters
                .SetProperty(w => w.UnavailableSinceUtc, (DateTime?)null)
                .SetProperty(w => w.UnavailabilityAlertLevelCode, noAlert));
    }

    /// <summary>
    /// Active, not paused webhooks with unavailability alerts enabled, unavailable since at least
    /// <paramref name="unavailableSinceUtc"/>, that haven't reached the last ("paused") alert level yet, along with
    /// their subscriptions.
    /// </summary>
    public Task<List<Webhook>> SelectUnavailableForAlertAsync(DateTime unavailableSinceUtc) {
        // Once a webhook reaches PausedAfterTwoDays it is no longer selected, so no alert goes
        // past the last level. Results are tracked, with their subscriptions loaded.
        string pausedByAlerts = WebhookUnavailabilityAlertLevel.PausedAfterTwoDays.GetCode();
        return dbContext.Webhooks
            .Include(w => w.Subscription)
            .Where(w =>
                !w.IsDeleted &&
                !w.IsPaused &&
                w.UnavailabilityAlertsEnabled &&
                w.UnavailableSinceUtc != null &&
                w.UnavailableSinceUtc <= unavailableSinceUtc &&
                w.UnavailabilityAlertLevelCode != pausedByAlerts)
            .ToListAsync();
    }
}
