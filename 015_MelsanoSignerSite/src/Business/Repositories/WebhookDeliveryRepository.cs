using System.Text;
using Microsoft.EntityFrameworkCore;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Classes;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Signer.Site.Services;

namespace Melsano.Signer.Site.Business.Repositories;

public partial class WebhookDeliveryRepository
{
    private readonly AppDbContext dbContext;
    private readonly BlobStorage blobStorage;

    public WebhookDeliveryRepository(AppDbContext dbContext, BlobStorage blobStorage)
    {
        this.dbContext = dbContext;
        this.blobStorage = blobStorage;
    }

    /// <summary>
    /// Blob name for a webhook delivery's payload, partitioned by event date.
    /// </summary>
    public static string PayloadBlobNameFor(DateTimeOffset date, Guid key) => $"{dayPrefix(date)}/{key}-payload";

    /// <summary>
    /// Blob name for a webhook delivery's response, partitioned by event date.
    /// </summary>
    public static string ResponseBlobNameFor(DateTimeOffset date, Guid deliveryId) => $"{dayPrefix(date)}/{deliveryId}-response";

    private static string dayPrefix(DateTimeOffset date)
    {
        // Converted to UTC first so one instant always maps to one folder whatever its offset:
        // 23:30 at offset -02:00 lands in the next day's folder. The padding keeps parts fixed
        // width, so month 3 becomes 03.
        var utc = date.UtcDateTime;
        return $"{utc.Year:D4}/{utc.Month:D2}/{utc.Day:D2}";
    }

    /// <summary>
    /// Stored as UTF-8 to match the decoding in GetContentAsync.
    /// </summary>
    public Task PutContentAsync(string blobName, string content)
        => blobStorage.PutAsync(BlobStorageFolders.WebhookDeliveries, blobName, Encoding.UTF8.GetBytes(content));

    public async Task<string?> GetContentAsync(string blobName)
    {
        // A null or empty name and a missing blob both yield null, so callers cannot tell a body
        // that was never stored from one already purged.
        if (string.IsNullOrEmpty(blobName)) return null;
        var bytes = await blobStorage.GetIfExistsAsync(BlobStorageFolders.WebhookDeliveries, blobName);
        return bytes is null ? null : Encoding.UTF8.GetString(bytes);
    }

    /// <summary>
    /// Loads a delivery's payload and response bodies from blob storage.
    /// </summary>
    public async Task LoadContentAsync(WebhookDelivery delivery)
    {
        delivery.Payload = await GetContentAsync(delivery.PayloadBlobName);
        delivery.ResponseBody = await GetContentAsync(delivery.ResponseBlobName);
    }

    public async Task AddAsync(WebhookDelivery delivery)
    {
        dbContext.WebhookDeliveries.Add(delivery);
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Loads a delivery with its subscription.
    /// </summary>
    public Task<WebhookDelivery?> SelectByIdAsync(Guid id)
        => dbContext.WebhookDeliveries
            .AsNoTracking()
            .Include(d => d.Subscription)
            .FirstOrDefaultAsync(d => d.Id == id);

    /// <summary>
    /// Loads a delivery only if it belongs to the given subscription.
    /// </summary>
    public Task<WebhookDelivery?> SelectBySubscriptionAsync(Guid subscriptionId, Guid id)
        => dbContext.WebhookDeliveries
            .AsNoTracking()
            .Include(d => d.Subscription)
            .FirstOrDefaultAsync(d => d.Id == id && d.SubscriptionId == subscriptionId);

    /// <summary>
    /// Paginated delivery log matching the given filters, newest first.
    /// </summary>
    public async Task<PaginatedSearchResponse<WebhookDelivery>> SelectPaginatedAsync(WebhookDeliveryListParameters searchParams)
    {
        // When both are set, OrganizationId wins over InstanceOnly. With neither set, deliveries
        // of every subscription and of the instance are returned.
        var query = applyFilters(dbContext.WebhookDeliveries.AsNoTracking(), searchParams);

        // Counted before Include, ordering and paging, so total covers every match and not just
        // this page.
        var total = await query.CountAsync();

        var items = await query
            .Include(d => d.Subscription)
            .OrderByDescending(d => d.DateUtc)
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        return new PaginatedSearchResponse<WebhookDelivery>(items, total);
    }

    /// <summary>
    /// IDs of the resendable deliveries on or before <paramref name="untilUtc"/>, within the
    /// subscription's scope and filters, oldest first, at most <paramref name="limit"/>.
    /// </summary>
    public Task<List<Guid>> SelectResendableIdsAsync(Guid subscriptionId, WebhookDeliveryListParameters searchParams,
        DateTime untilUtc, int limit)
        => resendable(subscriptionId, searchParams, untilUtc)
            .OrderBy(d => d.DateUtc).Select(d => d.Id).Take(limit).ToListAsync();

    /// <summary>
    /// Uses the same predicate as SelectResendableIdsAsync but without the limit, so the count can
    /// exceed the number of ids one call returns.
    /// </summary>
    public Task<int> CountResendableAsync(Guid subscriptionId, WebhookDeliveryListParameters searchParams, DateTime untilUtc)
        => resendable(subscriptionId, searchParams, untilUtc).CountAsync();

    /// <summary>
    /// The subscription's deliveries that match the log filters and were made up to
    /// <paramref name="untilUtc"/>: what a bulk resend repeats (later ones, such as the resends
    /// themselves, are left out).
    /// </summary>
    private IQueryable<WebhookDelivery> resendable(Guid subscriptionId, WebhookDeliveryListParameters searchParams, DateTime untilUtc)
        => applyFilters(dbContext.WebhookDeliveries.AsNoTracking().Where(d => d.SubscriptionId == subscriptionId), searchParams)
            .Where(d => d.DateUtc <= untilUtc);

    /// <summary>
    /// Applies the log/resend filters (scope, webhook, status, event type, document, date
    /// range).
    /// </summary>
    private static IQueryable<WebhookDelivery> applyFilters(IQueryable<WebhookDelivery> query,
        WebhookDeliveryListParameters searchParams)
    {
        // SubscriptionId null means the instance.
        if (searchParams.OrganizationId.HasValue)
            query = query.Where(d => d.SubscriptionId == searchParams.OrganizationId.Value);
        else if (searchParams.InstanceOnly == true)
            query = query.Where(d => d.SubscriptionId == null);

        if (searchParams.WebhookId.HasValue)
            query = query.Where(d => d.WebhookId == searchParams.WebhookId.Value);

        if (searchParams.Status.HasValue)
        {
            var statusCode = searchParams.Status.Value.GetCode();
            query = query.Where(d => d.StatusCode == statusCode);
        }

        if (searchParams.EventType.HasValue)
        {
            // Event types are matched by enum member name, so renaming a member stops matching
            // rows stored under the old name.
            var eventTypeCode = searchParams.EventType.Value.ToString();
            query = query.Where(d => d.EventTypeCode == eventTypeCode);
        }

        if (searchParams.DocumentId.HasValue)
            query = query.Where(d => d.DocumentId == searchParams.DocumentId.Value);

        if (searchParams.From.HasValue)
        {
            // Converted outside the lambda so it is sent as a UTC parameter. Both bounds are
            // inclusive.
            var fromUtc = searchParams.From.Value.UtcDateTime;
            query = query.Where(d => d.DateUtc >= fromUtc);
        }

        if (searchParams.To.HasValue)
        {
            var toUtc = searchParams.To.Value.UtcDateTime;
            query = query.Where(d => d.DateUtc <= toUtc);
        }

        return query;
    }

    /// <summary>
    /// Endpoints with at least one failed delivery since <paramref name="sinceUtc"/>: each
    /// endpoint's org, url and counts of total/failed deliveries. One grouped, server-side
    /// query, bounded at <paramref name="limit"/>.
    /// </summary>
    public async Task<List<WebhookFailureSummaryModel>> SelectFailureSummaryAsync(DateTime sinceUtc, int limit)
    {
        // Only Failed and Succeeded deliveries are grouped, so TotalCount ignores any other
        // status. Groups with no failures are dropped before ranking by FailedCount and cutting to
        // limit. The codes are read before the query so they go to the database as parameters.
        var failedCode = WebhookDeliveryStatus.Failed.GetCode();
        var succeededCode = WebhookDeliveryStatus.Succeeded.GetCode();

        // Only the deliveries since the given date are relevant for the counts.
        var grouped = await dbContext.WebhookDeliveries
            .AsNoTracking()
            .Where(d => d.DateUtc >= sinceUtc && (d.StatusCode == failedCode || d.StatusCode == succeededCode))
            .GroupBy(d => new { d.SubscriptionId, d.WebhookId })
            .Select(g => new
            {
                g.Key.SubscriptionId,
                g.Key.WebhookId,
                TotalCount = g.Count(),
                FailedCount = g.Count(d => d.StatusCode == failedCode),
                LastFailureUtc = g.Where(d => d.StatusCode == failedCode).Max(d => (DateTime?) d.DateUtc),
                LastSuccessUtc = g.Where(d => d.StatusCode == succeededCode).Max(d => (DateTime?) d.DateUtc)
            })
            .Where(g => g.FailedCount > 0)
            .OrderByDescending(g => g.FailedCount)
            .Take(limit)
            .ToListAsync();

        // Resolve names: org names from the subscription, URLs from the endpoint or, failing
        // that, from the latest delivery.
        var subscriptionIds = grouped.Where(g => g.SubscriptionId != null).Select(g => g.SubscriptionId!.Value).Distinct().ToList();
        var subscriptionNames = await dbContext.Subscriptions.AsNoTracking()
            .Where(s => subscriptionIds.Contains(s.Id))
            .Select(s => new { s.Id, s.Name })
            .ToDictionaryAsync(s => s.Id, s => s.Name);

        var webhookIds = grouped.Where(g => g.WebhookId != null).Select(g => g.WebhookId!.Value).Distinct().ToList();
        var webhookUrls = await dbContext.Webhooks.AsNoTracking()
            .Where(w => webhookIds.Contains(w.Id))
            .Select(w => new { w.Id, w.Url })
            .ToDictionaryAsync(w => w.Id, w => w.Url);

        var result = new List<WebhookFailureSummaryModel>();
        // A group whose WebhookId is null, or not found among the endpoints, costs one extra query
        // for its latest URL, so up to limit extra queries per call. The URL can still end up
        // null.
        foreach (var g in grouped)
        {
            // Webhook URL: prefer the endpoint, fall back to the latest delivery's snapshot.
            var webhookUrl = g.WebhookId != null && webhookUrls.TryGetValue(g.WebhookId.Value, out var url)
                ? url : await selectLatestUrlAsync(g.SubscriptionId, g.WebhookId);

            result.Add(new WebhookFailureSummaryModel
            {
                OrganizationId = g.SubscriptionId,
                OrganizationName = g.SubscriptionId != null
                    && subscriptionNames.TryGetValue(g.SubscriptionId.Value, out var name) ? name : null,
                WebhookId = g.WebhookId,
                WebhookUrl = webhookUrl,
                TotalCount = g.TotalCount,
                FailedCount = g.FailedCount,
                LastFailureDate = toOffset(g.LastFailureUtc),
                LastSuccessDate = toOffset(g.LastSuccessUtc)
            });
        }
        return result;
    }

    /// <summary>
    /// Latest recorded delivery URL for a subscription's webhook (or the instance's).
    /// </summary>
    private Task<string?> selectLatestUrlAsync(Guid? subscriptionId, Guid? webhookId)
        => dbContext.WebhookDeliveries.AsNoTracking()
            .Where(d => d.SubscriptionId == subscriptionId && d.WebhookId == webhookId)
            .OrderByDescending(d => d.DateUtc)
            .Select(d => d.WebhookUrl)
            .FirstOrDefaultAsync();

    /// <summary>
    /// How many failures the endpoint has accumulated since the given UTC date, test
    /// deliveries excluded.
    /// </summary>
    public Task<int> CountFailuresSinceAsync(Guid subscriptionId, Guid webhookId, DateTime sinceUtc)
    {
        var failedCode = WebhookDeliveryStatus.Failed.GetCode();
        var testCode = WebhookDeliveryOrigins.Test.GetCode();
        // Every failed attempt counts, so each retry of the same event adds one.
        return dbContext.WebhookDeliveries
            .Where(d => d.SubscriptionId == subscriptionId
                && d.WebhookId == webhookId
                && d.StatusCode == failedCode
                && d.OriginCode != testCode
                && d.DateUtc >= sinceUtc)
            .CountAsync();
    }

    /// <summary>
    /// How many distinct events failed on the endpoint since the given UTC date, test
    /// deliveries excluded.
    /// </summary>
    public Task<int> CountFailedEventsSinceAsync(Guid webhookId, DateTime sinceUtc)
    {
        var failedCode = WebhookDeliveryStatus.Failed.GetCode();
        var testCode = WebhookDeliveryOrigins.Test.GetCode();
        // Distinct EventId makes repeated failed attempts for one event count once. Unlike
        // CountFailuresSinceAsync, this is not limited to one subscription.
        return dbContext.WebhookDeliveries
            .Where(d => d.WebhookId == webhookId
                && d.StatusCode == failedCode
                && d.OriginCode != testCode
                && d.DateUtc >= sinceUtc)
            .Select(d => d.EventId).Distinct().CountAsync();
    }

    /// <summary>
    /// Per endpoint and status, the delivery count since the given UTC date, for the
    /// subscription.
    /// </summary>
    public async Task<List<(Guid WebhookId, string StatusCode, int Count)>> CountByWebhookAndStatusSinceAsync(Guid subscriptionId, DateTime sinceUtc)
    {
        var rows = await dbContext.WebhookDeliveries
            .AsNoTracking()
            .Where(d => d.SubscriptionId == subscriptionId && d.WebhookId != null && d.DateUtc >= sinceUtc)
            .GroupBy(d => new { d.WebhookId, d.StatusCode })
            .Select(g => new { g.Key.WebhookId, g.Key.StatusCode, Count = g.Count() })
            .ToListAsync();

        // WebhookId cannot be null here because the query excludes rows with no endpoint.
        return rows.ConvertAll(r => (r.WebhookId!.Value, r.StatusCode, r.Count));
    }

    /// <summary>
    /// A batch of expired deliveries: their ids plus the payload/response blob names to
    /// delete. Bounded so the purge never holds the whole set in memory; repeated runs drain
    /// the backlog oldest-first.
    /// </summary>
    public async Task<ExpiredBatch> SelectExpiredBatchAsync(DateTime cutoffUtc, int batchSize)
    {
        // Ascending date order with Take means each call returns the oldest expired rows, so
        // repeated calls drain the backlog. The cutoff is exclusive.
        var expired = await dbContext.WebhookDeliveries
            .AsNoTracking()
            .Where(d => d.DateUtc < cutoffUtc)
            .OrderBy(d => d.DateUtc)
            .Select(d => new { d.Id, d.EventId, d.PayloadBlobName, d.ResponseBlobName })
            .Take(batchSize)
            .ToListAsync();

        var ids = expired.ConvertAll(r => r.Id);
        var eventIds = expired.Select(r => r.EventId).Distinct().ToList();

        // Payload blobs still referenced by a surviving delivery of the same event are kept.
        var stillReferenced = await dbContext.WebhookDeliveries
            .AsNoTracking()
            .Where(d => eventIds.Contains(d.EventId) && !ids.Contains(d.Id) && d.PayloadBlobName != null)
            .Select(d => d.PayloadBlobName!)
            .Distinct()
            .ToListAsync();
        // Deliveries of the same event can share one payload blob, so a payload name still used by
        // a delivery outside this batch is kept off the delete list; deleting it would leave that
        // surviving delivery without a payload. With an empty batch both id lists are empty and no
        // blob names are returned.
        var payloadsStillUsed = stillReferenced.ToHashSet();

        // Response blobs always go; payload blobs only when no longer referenced.
        var blobNames = expired
            .Select(r => r.ResponseBlobName)
            .Concat(expired.Select(r => r.PayloadBlobName).Where(n => !payloadsStillUsed.Contains(n!)))
            .Where(n => !string.IsNullOrEmpty(n))
            .Select(n => n!)
            .Distinct()
            .ToList();

        return new ExpiredBatch(ids, blobNames);
    }

    public Task DeleteContentIfExistsAsync(string blobName)
        => blobStorage.DeleteIfExistsAsync(BlobStorageFolders.WebhookDeliveries, blobName);

    /// <summary>
    /// Runs as one set-based DELETE and bypasses the change tracker. An empty list deletes nothing
    /// and returns 0.
    /// </summary>
    public Task<int> DeleteAsync(List<Guid> ids)
        => dbContext.WebhookDeliveries
            .Where(d => ids.Contains(d.Id))
            .ExecuteDeleteAsync();

    /// <summary>
    /// Values read back from the database may carry DateTimeKind.Unspecified, which the
    /// DateTimeOffset constructor would treat as local time. Marking them UTC keeps the offset at
    /// zero. Null stays null.
    /// </summary>
    private static DateTimeOffset? toOffset(DateTime? utc)
        => utc is null ? null : new DateTimeOffset(DateTime.SpecifyKind(utc.Value, DateTimeKind.Utc));

    public record ExpiredBatch(List<Guid> DeliveryIds, List<string> BlobNames);
}
