/*
 * Reads and creates Transaction entities through the entities repository. Lookups by id come in a
 * nullable form, a throwing form, and one that also loads the FaceTec session and attempt
 * navigations. The monthly-user lookup and the paginated search filter on the stored type code
 * rather than on the enum. Create builds a transaction stamped with the current time and with the
 * request's agent, client version and tags. It then adds that transaction to the repository,
 * together with one metadata entity per tag.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Melsano.TelreTo.Site.Entities;
using Melsano.TelreTo.Site.Services.Invoicing;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;

namespace Melsano.TelreTo.Site.Services;

public class TransactionRepository
{
    private readonly IEntitiesRepository _entitiesRepository;
    private readonly ModelConverter _mc;
    private readonly RequestContext _requestContext;

    public TransactionRepository(IEntitiesRepository entitiesRepository, ModelConverter mc, RequestContext requestContext)
    {
        _entitiesRepository = entitiesRepository;
        _mc = mc;
        _requestContext = requestContext;
    }

    public async Task<Transaction?> SelectByIdAsync(Guid id)
    {
        return await _entitiesRepository.Transactions.FirstOrDefaultAsync(t => t.Id == id);
    }

    public async Task<Transaction?> SelectByIdWithSessionsAsync(Guid id)
    {
        // Loads the monthly sessions, the sessions, and the attempts with each attempt's session,
        // and throws a plain Exception when no row matches.
        var tr = await _entitiesRepository.Transactions.Include(t => t.FaceTecLiveness3dMonthlySessions).Include(t => t.FaceTecSessions).Include(t => t.FaceTecAttempts).ThenInclude(fta => fta.Session)
            .FirstOrDefaultAsync(t => t.Id == id);
        return tr ?? throw new Exception($"Transaction not found: {id}");
    }

    /// <summary>
    /// The subscription's monthly-user entry of the period last seen with this installation, if any.
    /// </summary>
    public async Task<Transaction?> GetFaceTecLiveness3dMonthlyUserAsync(Guid subId, string installationId, InvoicePeriod period)
    {
        // The filter compares the stored TypeCode column, so the enum is converted to its code
        // before the query is built.
        var typeCode = Melsano.Spa.Engine.EnumEncoding.GetCode(TransactionTypesV2.FaceTecLiveness3dMonthlyUser);
        // The period becomes a UTC range with the start inclusive and the end exclusive, so a
        // transaction dated exactly at EndDate belongs to the next period.
        var startUtc = period.StartDate.UtcDateTime;
        var endUtc = period.EndDate.UtcDateTime;
        return await _entitiesRepository.Transactions
            .Where(t => t.SubscriptionId == subId && t.TypeCode == typeCode && t.FaceTecLiveness3dMonthlyUserLatestInstallationId == installationId
                && t.DateUtc >= startUtc && t.DateUtc < endUtc)
            .OrderByDescending(t => t.DateUtc)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// The transactions of the request's subscription (all, with none selected), newest first,
    /// filtered by type, agent and invoice, paged by date as the other SPA lists.
    /// </summary>
    public async Task<PaginatedSearchResponse<TransactionSummary>> SelectPaginatedAsync(TransactionSearchParams searchParams)
    {
        var query = _entitiesRepository.Transactions.AsQueryable();
        // Without a request subscription, no subscription filter is added and the query spans
        // every subscription.
        if (_requestContext.RequestSubscription.HasValue)
        {
            var subId = _requestContext.RequestSubscription.Value.DbSubscriptionId;
            query = query.Where(t => t.SubscriptionId == subId);
        }
        if (searchParams.Type.HasValue)
        {
            var typeCode = Melsano.Spa.Engine.EnumEncoding.GetCode(searchParams.Type.Value);
            query = query.Where(t => t.TypeCode == typeCode);
        }
        if (searchParams.AgentId.HasValue)
        {
            query = query.Where(t => t.AgentId == searchParams.AgentId);
        }
        if (searchParams.InvoiceId.HasValue)
        {
            query = query.Where(t => t.InvoiceId == searchParams.InvoiceId);
        }
        // Only the paging and date fields are copied here; the type, agent and invoice filters are
        // already on the query.
        var byDate = new ClientAppApi.SearchParams.PaginatedSearchByDateParams
        {
            Cursor = searchParams.Cursor,
            StartDate = searchParams.StartDate,
            EndDate = searchParams.EndDate,
            Limit = searchParams.Limit,
            Offset = searchParams.Offset,
            Order = searchParams.Order,
            Q = searchParams.Q
        };
        // DateUtc is the column the paging orders and cursors on, and each row is mapped to a
        // summary by ToSummary.
        return await query.ToDtoPaginatedSearchResponseByDateAsync(t => t.DateUtc, t => _mc.ToSummary(t), t => t.Date, byDate);
    }

    /// <summary>
    /// Same lookup as SelectByIdAsync, but a missing id becomes an exception instead of null.
    /// </summary>
    public async Task<Transaction> SelectRequiredByIdAsync(Guid id)
    {
        var tr = await SelectByIdAsync(id);
        return tr ?? throw new Exception($"Transaction not found: {id}");
    }

    public Transaction Create(Guid subId, TransactionTypesV2 type, string? typeDiscriminator = null, string? details = null)
    {
        // The id is generated up front, so the metadata rows below can reference it before
        // anything is stored.
        var tr = new Transaction
        {
            Id = _entitiesRepository.CreateId(),
            Type = type,
            TypeDiscriminator = typeDiscriminator,
            Details = details,
            SubscriptionId = subId,
            Date = DateTimeOffset.Now,
            AgentId = _requestContext.Agent?.Id,
            ClientVersion = _requestContext.ClientVersion
        };
        // Details are cropped to 200 characters after construction; a null value stays null.
        tr.Details = tr.Details?.Crop(200);
        var tags = _requestContext.Tags;
        // Each tag item becomes its own TransactionMetadata entity tied to the new transaction's
        // id; with null or empty tags, none are added.
        if (tags is not null && tags.Count > 0)
        {
            foreach (var item in tags.GetAllItems())
            {
                _entitiesRepository.AddEntity(TransactionMetadata.Create(tr.Id, item));
            }
        }
        _entitiesRepository.AddEntity(tr);
        return tr;
    }
}
