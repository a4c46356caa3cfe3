/*
 * Reads orders and their related records from the EF Core context: single-order lookups, counts,
 * paged queue and list views, exports and status-transition histories. Two base queries set the
 * eager loading. GetSimpleOrders loads the holder, type, holder type and customer account;
 * GetFullOrders adds the authorities, agents, active video conference and, optionally, document
 * validations. Most order queries start from one of these and add filters, and the paged methods
 * count the filtered query, take one page by offset and limit, and convert it with ModelConverter.
 * Time filters read the current time from ITimeProvider and the imminence limit from OrderConfig,
 * and the confirmation queue also reads the request's agent and the general config to hide the
 * agent's own orders; no method here writes to the context.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Abstractions;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using RT.Comb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

public partial class OrderRepository
{
    /// <summary>
    /// The EF Core context every query is built on; queries stay composable IQueryable values and
    /// run only at the awaited Count, First, Any or ToList call.
    /// </summary>
    private readonly AppDbContext dbContext;
    private readonly ModelConverter mc;
    /// <summary>
    /// Supplies the imminence limit for confirmation deadlines and whether one agent may both
    /// validate and confirm an order.
    /// </summary>
    private readonly IOptions<OrderConfig> orderConfig;
    private readonly IOptions<VideoIdentificationConfig> videoIdentificationConfig;
    private readonly ICombProvider combProvider;
    private readonly ITimeProvider timeProvider;
    /// <summary>
    /// Read here only for DenySelfOperations in the confirmation queue.
    /// </summary>
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    /// <summary>
    /// Its Agent is the caller whose own orders the confirmation queue and the self listings
    /// filter.
    /// </summary>
    private readonly RequestContext requestContext;

    /// <summary>
    /// Computed once when the type is initialized; it holds the status codes as stored, so Contains
    /// can be compared directly against StatusCode in the query.
    /// </summary>
    private static readonly List<string> ClosedOrderStatusCodes = Constants.ClosedOrderStatus.Select(s => s.GetCode()).ToList();

    public OrderRepository(AppDbContext dbContext, ModelConverter mc, IOptions<OrderConfig> orderConfig, ICombProvider combProvider, ITimeProvider timeProvider,
        IOptions<AppGeneralConfig> appGeneralConfig, RequestContext requestContext, IOptions<VideoIdentificationConfig> videoIdentificationConfig)
    {
        this.dbContext = dbContext;
        this.mc = mc;
        this.orderConfig = orderConfig;
        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
        this.appGeneralConfig = appGeneralConfig;
        this.requestContext = requestContext;
        this.videoIdentificationConfig = videoIdentificationConfig;
    }

    /// <summary>
    /// Base query for the lighter views: each call returns a new, unexecuted query with the order's
    /// type, holder type, holder and customer account loaded, which callers narrow further.
    /// </summary>
    public IQueryable<Order> GetSimpleOrders()
    {
        return dbContext.Orders
            .Include(o => o.Type)
            .Include(o => o.HolderType)
            .Include(o => o.Holder)
            .Include(o => o.CustomerAccount);
    }

    /// <summary>
    /// Builds on the simple query with the authorities, agents and active video conference;
    /// document validations load by default and are skipped when the flag is false, as the export
    /// does.
    /// </summary>
    public IQueryable<Order> GetFullOrders(bool includeDocumentValidations = true)
    {
        var query = GetSimpleOrders()
            .Include(o => o.Type).ThenInclude(t => t!.AllowedHolderTypes)
            .Include(o => o.RegistrationAuthority).ThenInclude(ra => ra.CertificationAuthority)
            .Include(o => o.OriginalRegistrationAuthority)
            .Include(o => o.ValidationAgent)
            .Include(o => o.ConfirmationAgent)
            .Include(o => o.ActiveVideoConference)
            .AsQueryable();

        if (includeDocumentValidations) query = query.Include(o => o.DocumentValidations);

        return query;
    }

    /// <summary>
    /// Returns null when no order has the id; because it uses the full query, every related entity
    /// listed there is loaded.
    /// </summary>
    public async Task<Order?> SelectByIdAsync(Guid id)
    {
        return await GetFullOrders().Where(o => o.Id == id).FirstOrDefaultAsync();
    }

    /// <summary>
    /// A missing id raises a plain Exception, whereas the number lookups raise an ApiException with
    /// MISSING_ORDER.
    /// </summary>
    public async Task<Order> RequiredSelectByIdAsync(Guid id)
    {
        var order = await SelectByIdAsync(id);

        if (order == null)
            throw new Exception($"Order {id} not found");

        return order;
    }

    /// <summary>
    /// Same lookup as by id, but with only the simple includes, for callers that need no agents or
    /// authorities.
    /// </summary>
    public async Task<Order> RequiredSelectSimpleByIdAsync(Guid id)
    {
        var order = await GetSimpleOrders()
            .Where(o => o.Id == id)
            .FirstOrDefaultAsync();

        if (order == null)
            throw new Exception($"Order {id} not found");

        return order;
    }

    public async Task<Order?> SelectByNumberAsync(string number)
    {
        // The input is passed through DbNormalizeNumber and compared with the stored
        // NormalizedNumber; no match gives null.
        return await GetFullOrders().Where(o => o.NormalizedNumber == number.DbNormalizeNumber()).FirstOrDefaultAsync();
    }

    public async Task<Order?> SelectSimpleByNumberAsync(string number)
    {
        return await GetSimpleOrders().Where(o => o.NormalizedNumber == number.DbNormalizeNumber()).FirstOrDefaultAsync();
    }

    public async Task<Order> RequiredSelectByNumberAsync(string number)
    {
        var order = await SelectByNumberAsync(number);

        if (order == null)
            throw new ApiException(ErrorCodes.MISSING_ORDER, "Order not found");

        return order;
    }

    /// <summary>
    /// Any string Guid.TryParse accepts is looked up by Id; everything else is treated as an order
    /// number, so a number reaches the id lookup only if it parses as a GUID.
    /// </summary>
    public Task<Order> RequiredSelectByIdentifierAsync(string identifier)
    {
        if (!Guid.TryParse(identifier, out Guid id))
            return RequiredSelectByNumberAsync(identifier);

        return RequiredSelectByIdAsync(id);
    }

    /// <summary>
    /// Same dispatch as above but returning simple orders; the number path keeps its default of not
    /// loading document validations.
    /// </summary>
    public Task<Order> RequiredSelectSimpleByIdentifierAsync(string identifier)
    {
        if (!Guid.TryParse(identifier, out Guid id))
            return RequiredSelectSimpleByNumberAsync(identifier);

        return RequiredSelectSimpleByIdAsync(id);
    }

    public async Task<Order> RequiredSelectSimpleByNumberAsync(string number, bool includeDocumentValidations = false)
    {
        var query = GetSimpleOrders();

        if (includeDocumentValidations)
            query = query.Include(o => o.DocumentValidations);

        var order = await query.Where(o => o.NormalizedNumber == number.DbNormalizeNumber()).FirstOrDefaultAsync();

        if (order == null)
            throw new ApiException(ErrorCodes.MISSING_ORDER, "Order not found");

        return order;
    }

    /// <summary>
    /// Counts the confirmation queue as it looks when starting a confirmation, so the
    /// self-operation filters in GetFromConfirmationQueue apply to the request's agent.
    /// </summary>
    public async Task<int> SelectWaitingConfirmationCountAsync(Guid userId, Authority? authority = null)
    {
        var query = GetFromConfirmationQueue(true, authority);

        return await query.CountAsync();
    }

    /// <summary>
    /// Counts the video identification queue, with the authority passed on to
    /// FromVideoIdentificationQueue.
    /// </summary>
    public async Task<int> SelectPendingVideoIdentificationCountAsync(Guid userId, Authority? authority = null)
    {
        return await GetSimpleOrders()
            .FromVideoIdentificationQueue(authority)
            .CountAsync();
    }

    /// <summary>
    /// Matches the TCN against either of the two stored TCN fields, only among Brazil orders;
    /// returns the first match or null.
    /// </summary>
    public async Task<BrazilOrder?> SelectByTcnAsync(string tcn)
    {
        var order = await GetFullOrders()
            .OfType<BrazilOrder>()
            .Where(o => o.NorletraPSBioTcn == tcn || o.NorletraPSBioRelatedTransactionTcn == tcn)
            .FirstOrDefaultAsync();

        return order;
    }

    /// <summary>
    /// Shared paging step: the count runs on the whole filtered query before Skip and Take, so the
    /// total covers all matches, not just the page. With Offset 20 and Limit 10 it loads matches 21
    /// to 30 and returns them with the full count; conversion to summaries runs on the loaded list.
    /// </summary>
    async Task<PaginatedSearchResponse<OrderSummary>> listPaginatedAsync(PaginatedSearchParams searchParams, IQueryable<Order> query)
    {
        var count = await query.CountAsync();

        var inbox = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var summaryInbox = inbox.Select(o => mc.ToSummary(o));

        return new PaginatedSearchResponse<OrderSummary>(summaryInbox, count);
    }


    /// <summary>
    /// Paged order list for the authority, with filters and order built by getListQuery.
    /// </summary>
    public async Task<PaginatedSearchResponse<OrderSummary>> ListAsync(OrderListParameters searchParams, Authority? authority = null, string? orderBy = null)
    {
        return await listPaginatedAsync(searchParams, getListQuery(searchParams, authority, orderBy: orderBy));
    }

    /// <summary>
    /// Restricts the list to the request agent's own orders through WithSelfOrderFilter.
    /// </summary>
    public async Task<PaginatedSearchResponse<OrderSummary>> ListSelfAsync(OrderListParameters searchParams, Authority? authority = null)
    {
        var query = getListQuery(searchParams, authority, isSelfOperation: true);

        return await listPaginatedAsync(searchParams, query);
    }

    /// <summary>
    /// Loads every matching order at once, with no paging, as full orders without document
    /// validations.
    /// </summary>
    public async Task<List<Order>> ListExportAllAsync(OrderListParameters searchParams, Authority authority)
    {
        var query = getListQuery(searchParams, authority, isExport: true);

        return await query.ToListAsync();
    }
    public async Task<List<Order>> ListExportAllSelfAsync(OrderListParameters searchParams, Authority authority)
    {
        var query = getListQuery(searchParams, authority, isSelfOperation: true, isExport: true);

        return await query.ToListAsync();
    }

    /// <summary>
    /// StartConfirmation from the parameters decides whether the caller's own orders are hidden
    /// from the queue.
    /// </summary>
    public async Task<PaginatedSearchResponse<OrderSummary>> ListConfirmationQueueAsync(OrderConfirmationListParams searchParams, Authority? authority = null)
    {
        var query = GetFromConfirmationQueue(searchParams.StartConfirmation, authority);

        return await listPaginatedAsync(searchParams, query);
    }

    /// <summary>
    /// Pending confirmations whose deadline falls before the configured imminence limit, earliest
    /// deadline first.
    /// </summary>
    public async Task<PaginatedSearchResponse<OrderSummary>> ListImminentDeadlineAsync(PaginatedSearchParams searchParams, Authority? authority = null)
    {
        var imminenceLimit = orderConfig.Value.GetOrderImminenceLimit(timeProvider);

        IQueryable<Order> query = GetSimpleOrders()
            .WithPendingConfirmation(timeProvider, authority)
            .Where(o => o.MaxConfirmationDateUtc!.Value < imminenceLimit.UtcDateTime)
            .OrderBy(o => o.MaxConfirmationDateUtc!.Value)
            .AsQueryable();

        if (authority != null)
            query = query.WithAuthority(authority);

        return await listPaginatedAsync(searchParams, query);
    }

    public async Task<PaginatedSearchResponse<OrderSummary>> ListDeadlineExpiredAsync(PaginatedSearchParams searchParams, Authority? authority = null)
    {
        // Orders not in a closed status and not archived whose deadline is already past; in the
        // translated SQL a null deadline does not satisfy the comparison, so orders without one
        // are left out. Earliest deadline first.
        IQueryable<Order> query = GetSimpleOrders()
            .Where(o => !ClosedOrderStatusCodes.Contains(o.StatusCode) && o.MaxConfirmationDateUtc!.Value < timeProvider.Now.UtcDateTime)
            .Where(o => !o.IsArchived)
            .OrderBy(o => o.MaxConfirmationDateUtc!.Value);

        if (authority != null)
            query = query.WithAuthority(authority);

        return await listPaginatedAsync(searchParams, query);
    }

    public async Task<PaginatedSearchResponse<OrderSummary>> SelectInConfirmationByAgentAsync(Guid agentId, PaginatedSearchParams searchParams)
    {
        // Status is not mapped: the stored code is compared.
        var inConfirmationCode = OrderStatus.InConfirmation.GetCode();
        // Orders the given agent is currently confirming, earliest deadline first, paged the same
        // way as listPaginatedAsync.
        var query = GetSimpleOrders()
            .Where(o => o.StatusCode == inConfirmationCode && o.ConfirmationAgentId == agentId)
            .OrderBy(o => o.MaxConfirmationDateUtc);

        var count = await query.CountAsync();

        var sessions = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var summaryInbox = sessions.Select(o => mc.ToSummary(o));

        return new PaginatedSearchResponse<OrderSummary>(summaryInbox, count);
    }

    /// <summary>
    /// Paged form of the same video identification queue that
    /// SelectPendingVideoIdentificationCountAsync counts.
    /// </summary>
    public async Task<PaginatedSearchResponse<OrderSummary>> ListWaitingVideoValidationAsync(PaginatedSearchParams searchParams, Authority? authority = null)
    {
        var query = GetSimpleOrders()
            .FromVideoIdentificationQueue(authority);

        return await listPaginatedAsync(searchParams, query);
    }

    public async Task<PaginatedSearchResponse<OrderSummary>> SelectOpenValidationOrdersByUserIdAsync(Guid userId, OpenOrderQueryType queryType, PaginatedSearchParams searchParams,
        RegistrationAuthority? registrationAuthority, bool videoIdentification)
    {
        // Orders whose deadline has passed never appear, whatever their status or agent (no deadline:
        // never expired, as Order.IsExpired). Status and issue type are not mapped: the stored codes
        // are compared.
        var now = timeProvider.Now.UtcDateTime;
        var videoIdentificationCode = IssueTypes.VideoIdentification.GetCode();
        var openOrders = GetSimpleOrders()
            .Where(o => o.MaxConfirmationDateUtc == null || o.MaxConfirmationDateUtc > now)
            .Where(o => (o.IssueTypeCode == videoIdentificationCode) == videoIdentification);

        // Open validations: waiting for an agent (or for the holder's resources) and started by one
        // (InValidation, as an agent's start and the completed video identification set it); a video
        // identification order also while it waits for the holder's video.
        var statusCodes = (!videoIdentification
            ? new[] { OrderStatus.WaitingValidation, OrderStatus.InValidation, OrderStatus.WaitingResources }
            : new[] { OrderStatus.WaitingVideoIdentification, OrderStatus.InValidation }).Select(s => s.GetCode()).ToList();
        // Codes are precomputed into a list so the status filter compares against StatusCode
        // directly.
        openOrders = openOrders.Where(o => statusCodes.Contains(o.StatusCode));
        

        // The query types are separate checks, so at most one branch applies; any other value adds
        // no agent or authority filter beyond the deadline, issue type and status filters above.
        if (queryType == OpenOrderQueryType.CurrentValidation)
            openOrders = openOrders.Where(o => o.ValidationAgentId == userId);

        // Orders taken by some other agent: unassigned orders and the caller's own are both
        // excluded.
        if (queryType == OpenOrderQueryType.CurrentValidationByOtherUser)
            openOrders = openOrders
            .Where(o => o.ValidationAgentId != userId)
            .Where(o => o.ValidationAgentId != null);

        // The manager view filters only by registration authority, so it includes every agent's
        // orders and unassigned ones; registrationAuthority must not be null here or for
        // ToBeValidated.
        if (queryType == OpenOrderQueryType.CurrentValidationByOtherUserForManager)
            openOrders = openOrders.Where(o => o.RegistrationAuthorityId == registrationAuthority!.Id);

        // Unassigned orders of the authority; for video identification they must also be in that
        // authority's video identification queue.
        if (queryType == OpenOrderQueryType.ToBeValidated)
        {
            openOrders = openOrders.Where(o => o.ValidationAgentId == null);

            openOrders = openOrders.Where(o => o.RegistrationAuthorityId == registrationAuthority!.Id);

            if (videoIdentification)
            {
                openOrders = openOrders.FromVideoIdentificationQueue(registrationAuthority);
            }
        }

        // Oldest created first. Example: with videoIdentification false and CurrentValidation, the
        // result is orders in WaitingValidation, InValidation or WaitingResources, not of the
        // video identification issue type, with no deadline or a future one, held by userId.
        var query = openOrders
            .OrderBy(o => o.CreationDateUtc);

        var count = await query.CountAsync();

        var orders = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var summaryOrders = orders.Select(o => mc.ToSummary(o));

        return new PaginatedSearchResponse<OrderSummary>(summaryOrders, count);
    }

    /// <summary>
    /// Checks whether any order uses the certificate type, without loading orders.
    /// </summary>
    public Task<bool> AnyOfType(Guid certificateTypeId)
    {
        return dbContext.Orders.AnyAsync(o => o.TypeId == certificateTypeId);
    }

    /// <summary>
    /// A missing conference raises an ApiException with ORDER_OPERATION_NOT_ALLOWED; its order is
    /// loaded with it.
    /// </summary>
    public async Task<VideoConference> SelectVideoConferenceAsync(Guid id)
    {
        var videoConference = await dbContext.VideoConferences
            .Include(vc => vc.Order)
            .Where(vcd => vcd.Id == id)
            .FirstOrDefaultAsync();

        if (videoConference == null)
            throw new ApiException(ErrorCodes.ORDER_OPERATION_NOT_ALLOWED, $"Video conference {id} not found");

        return videoConference;
    }
    
    /// <summary>
    /// Certificated Brazil orders of a holder, matched on the CPF as given and the exact birth
    /// date, newest validity start first; only holder and type are loaded.
    /// </summary>
    public async Task<List<Order>> SelectBrazilOrdersWithCertificateAsync(string cpf, DateTimeOffset birthDate)
    {
        var certificates = await dbContext.Orders
            .Include(o => o.Holder)
            .Include(o => o.Type)
            .Where(o => o.AmpliaCertificateId.HasValue && o is BrazilOrder && ((BrazilHolder)o.Holder!).Cpf == cpf && o.Holder!.BirthDate == birthDate)
            .OrderByDescending(o => o.CertificateValidityStartDateUtc)
            .ToListAsync();

        return certificates;
    }

    /// <summary>
    /// Matches the identification as given, with no normalization here, against the holder's
    /// NormalizedIdentification together with the document type; newest validity start first.
    /// </summary>
    public async Task<List<Order>> SelectParaguayOrdersWithCertificateAsync(ParaguayDocumentTypes identificationType, string identification)
    {
        var certificates = await GetSimpleOrders()
            .Include(o => o.Holder)
            .Include(o => o.Type)
            .Where(o => o.AmpliaCertificateId.HasValue)
            .Where(o => o is ParaguayOrder && ((ParaguayHolder)o.Holder!).IdentificationType == identificationType && ((ParaguayHolder)o.Holder!).NormalizedIdentification == identification)
            .OrderByDescending(o => o.CertificateValidityStartDateUtc)
            .ToListAsync();

        return certificates;
    }

    /// <summary>
    /// Base query for status transitions, loading the order and both agents.
    /// </summary>
    private IQueryable<OrderStatusTransition> getTransitions()
    {
        return dbContext.OrderStatusTransitions
            .Include(ost => ost.Order)
            .Include(ost => ost.ValidationAgent)
            .Include(ost => ost.ConfirmationAgent)
            .AsQueryable();
    }

    public async Task<OrderStatusTransition?> SelectTransitionsByIdAsync(Guid id)
    {
        return await getTransitions()
            .Where(ost => ost.Id == id)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// The date window is half-open, StartDate inclusive and EndDate exclusive, so midnight of one
    /// day to midnight of the next covers exactly that day; either bound may be absent. Results are
    /// sorted by date in the requested direction, then paged.
    /// </summary>
    public async Task<PaginatedSearchResponse<OrderStatusTransitionModel>> ListPaginatedOrderStatusTransitionsByAgentAsync(Guid orderCreatorId, OrderStatusTransitionSearchParams searchParams)
    {
        var query = getTransitions().Where(ost => ost.OrderCreatorId == orderCreatorId);

        if(searchParams.StartDate != null)
            query = query.Where(ost => ost.DateUtc >=  searchParams.StartDate!.Value.UtcDateTime);

        if (searchParams.EndDate != null)
            query = query.Where(ost => ost.DateUtc < searchParams.EndDate!.Value.UtcDateTime);

        query = query.OrderBy(pr => pr.DateUtc, searchParams.Order);

        var count = await query.CountAsync();

        var orders = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var models = orders.Select(o => mc.ToModel(o)).ToList();

        return new PaginatedSearchResponse<OrderStatusTransitionModel>(models, count);
    }

    /// <summary>
    /// Only the passed order's Id is used; the transitions are sorted by date in the requested
    /// direction, then paged.
    /// </summary>
    public async Task<PaginatedSearchResponse<OrderStatusTransitionModel>> ListPaginatedOrderStatusTransitionsAsync(Order order, PaginatedSearchParams searchParams)
    {
        var query = getTransitions()
            .Where(ost => ost.OrderId == order.Id);

        query = query.OrderBy(pr => pr.DateUtc, searchParams.Order);

        var count = await query.CountAsync();

        var orders = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var models = orders.Select(o => mc.ToModel(o)).ToList();

        return new PaginatedSearchResponse<OrderStatusTransitionModel>(models, count);
    }

    /// <summary>
    /// Builds the ordered confirmation queue that the count and the paged list share; it is not
    /// executed here.
    /// </summary>
    public IQueryable<Order> GetFromConfirmationQueue(bool startConfirmation, Authority? authority = null)
    {
        IQueryable<Order> orderQuery = GetSimpleOrders()
            .WithPendingConfirmation(timeProvider, authority);

        // Self filters apply only when starting a confirmation and the request's agent is a User.
        if (startConfirmation && requestContext.Agent is User user)
        {
            // With DenySelfOperations, an order stays only if its holder is a Brazil, Paraguay or
            // Cabo Verde holder whose identifiers differ from the user's Identifier; for Cabo
            // Verde both identification and NIF must differ, and a holder of any other type
            // matches none of the three conditions.
            if (appGeneralConfig.Value.DenySelfOperations)
            {
                //Regra especial para evitar confirmações feitas por responsáveis pela validação presencial, essa regra
                //está aqui para evitar que o backoffice mostre opções de pedidos a serem confirmados para nao falhar no backend,
                //mantendo esse pedido apenas agurdando confirmação, mesmo que o usuario atual tenha permissão para confirma-lo
                orderQuery = orderQuery.Where(o =>
                    o.Holder is BrazilHolder && ((BrazilHolder)o.Holder).Cpf != user.Identifier ||
                    o.Holder is ParaguayHolder && ((ParaguayHolder)o.Holder).NormalizedIdentification != user.Identifier ||
                    o.Holder is CaboVerdeHolder && ((CaboVerdeHolder)o.Holder).NormalizedIdentification != user.Identifier && ((CaboVerdeHolder)o.Holder).NormalizedNif != user.Identifier
                );                
            }

            // Unless configured otherwise, orders this user validated are hidden, so the validator
            // does not see them as confirmable.
            if (!orderConfig.Value.AllowSameValidationAndConfirmationAgent)
            {
                orderQuery = orderQuery.Where(o => o.ValidationAgentId != user.Id);
            }
        }

        // Sort key: an imminent deadline sorts by its date, everything else sorts as
        // DateTime.MaxValue, then ties go by queue entry. Example: A due in 1 hour with a limit 2
        // hours ahead comes first; B due in 5 hours and C with no deadline share MaxValue, so
        // whichever entered the queue earlier follows.
        var imminenceLimit = orderConfig.Value.GetOrderImminenceLimit(timeProvider);

        orderQuery = orderQuery
            .OrderBy(o => (o.MaxConfirmationDateUtc.HasValue && o.MaxConfirmationDateUtc.Value < imminenceLimit.UtcDateTime) ? o.MaxConfirmationDateUtc.Value : DateTime.MaxValue)
            .ThenBy(o => o.ConfirmationQueueEnterDateUtc);

        return orderQuery;
    }

    /// <summary>
    /// Orders flagged with Alert, sorted by last update in the direction the parameters' Order
    /// gives.
    /// </summary>
    public async Task<PaginatedSearchResponse<OrderSummary>> ListAlertAsync(PaginatedSearchParams searchParams, Authority? authority)
    {
        var query = GetSimpleOrders().Where(o => o.Alert);

        if (authority != null)
            query = query.WithAuthority(authority);

        query = query.OrderBy(o => o.UpdateDateUtc, searchParams.Order);

        return await listPaginatedAsync(searchParams, query);
    }

    /// <summary>
    /// The order list's query: the authority's orders (or the agent's own), filtered by each given
    /// parameter, newest first. The export loads the full orders.
    /// </summary>
    private IQueryable<Order> getListQuery(OrderListParameters searchParams, Authority? authority, bool isSelfOperation = false, bool isExport = false, string? orderBy = null)
    {
        // The export uses full orders without document validations and the lists use simple ones;
        // the authority scope applies before any filter.
        var query = (isExport ? GetFullOrders(false) : GetSimpleOrders()).WithAuthority(authority);
        if (isSelfOperation)
            query = query.WithSelfOrderFilter(requestContext.Agent);
        if (searchParams.Status.HasValue)
        {
            // StatusCode holds the stored code, so the enum value is converted before comparison.
            var statusCode = searchParams.Status.Value.GetCode();
            query = query.Where(o => o.StatusCode == statusCode);
        }
        if (!string.IsNullOrEmpty(searchParams.Number))
        {
            // Number, sale number, email and organization identifier are normalized before
            // comparison with their normalized columns.
            var number = searchParams.Number.DbNormalizeNumber();
            query = query.Where(o => o.NormalizedNumber == number);
        }
        if (!string.IsNullOrEmpty(searchParams.SaleNumber))
        {
            var saleNumber = searchParams.SaleNumber.DbNormalizeNumber();
            query = query.Where(o => o.NormalizedSaleNumber == saleNumber);
        }
        if (!string.IsNullOrEmpty(searchParams.HolderEmail))
        {
            var email = searchParams.HolderEmail.DbNormalizeEmail();
            query = query.Where(o => o.Holder.NormalizedEmailAddress == email);
        }
        // The holder identifier is compared as given with a Brazil holder's Cpf or a Paraguay
        // holder's Identification; either match is enough.
        if (!string.IsNullOrEmpty(searchParams.HolderIdentifier))
            query = query.Where(o => ((BrazilHolder)o.Holder).Cpf == searchParams.HolderIdentifier || ((ParaguayHolder)o.Holder).Identification == searchParams.HolderIdentifier);
        if (!string.IsNullOrEmpty(searchParams.OrganizationIdentifier))
        {
            var organizationIdentifier = searchParams.OrganizationIdentifier.DbNormalize();
            query = query.Where(o => o.Holder.NormalizedOrganizationIdentifier == organizationIdentifier);
        }
        if (searchParams.IssuedOnly)
            query = query.Where(o => o.IssueDateUtc != null);
        // Issue and creation date bounds are both inclusive, unlike the half-open window of the
        // transition history.
        if (searchParams.MinIssueDate.HasValue)
            query = query.Where(o => o.IssueDateUtc >= searchParams.MinIssueDate.Value.UtcDateTime);
        if (searchParams.MaxIssueDate.HasValue)
            query = query.Where(o => o.IssueDateUtc <= searchParams.MaxIssueDate.Value.UtcDateTime);
        if (searchParams.MinCreationDate.HasValue)
            query = query.Where(o => o.CreationDateUtc >= searchParams.MinCreationDate.Value.UtcDateTime);
        if (searchParams.MaxCreationDate.HasValue)
            query = query.Where(o => o.CreationDateUtc <= searchParams.MaxCreationDate.Value.UtcDateTime);
        if (searchParams.CertificateTypeId.HasValue)
            query = query.Where(o => o.TypeId == searchParams.CertificateTypeId.Value);
        if (searchParams.CustomerAccountId.HasValue)
            query = query.Where(o => o.CustomerAccountId == searchParams.CustomerAccountId.Value);
        // All given filters combine; newest created first.
        return query.OrderByDescending(o => o.CreationDateUtc);
    }
}
