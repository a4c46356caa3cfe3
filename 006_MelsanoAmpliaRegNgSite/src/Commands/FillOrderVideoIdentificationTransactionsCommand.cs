/*
 * Backfills, for video identification orders that already finished before completion tracking
 * existed, a completed event and a completed order transaction. GetQuery selects orders with the
 * video identification issue type, a validation queue enter date and no transaction of the
 * completed subtype. RunEntryAsync then handles one such order: it adds the event only when none
 * is stored yet and always adds one transaction. Because orders that already have the transaction
 * are filtered out, running the command again skips orders it has already filled.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Commands;
using Microsoft.EntityFrameworkCore;
using RT.Comb;

namespace Melsano.AmpliaRegNg.Site.Commands;

/// <summary>
/// Creates the OrderVideoIdentificationCompleted Event and the OrderTransaction 
/// for old Orders that are Video Identification ones and have already completed, 
/// before this tracking existed
/// </summary>
[Command("fill-video-identification-transactions", "Fill the OrderVideoIdentificationCompleted Event and OrderTransaction for old Video Identification orders that completed before this tracking existed, based on VideoIdentificationValidationQueueEnterDate, optional args --batchsize X --logfrequency Y")]
public class FillOrderVideoIdentificationTransactionsCommand : BatchCommand<Order>
{
    private static readonly string orderEntityTypeCode = EnumEncoding.GetCode(EntityTypes.Order);
    private static readonly string completedEventCode = EnumEncoding.GetCode(EventTypes.OrderVideoIdentificationCompleted);
    private static readonly string videoIdentificationIssueTypeCode = EnumEncoding.GetCode(IssueTypes.VideoIdentification);
    private static readonly string completedSubtypeCode = EnumEncoding.GetCode(OrderTransactionSubtype.VideoIdentificationCompleted);

    private readonly ICombProvider combProvider;
    private readonly EntitiesRepository entitiesRepository;

    /// <param name="dbContext"></param>
    /// <param name="combProvider"></param>
    /// <param name="entitiesRepository"></param>
    public FillOrderVideoIdentificationTransactionsCommand(AppDbContext dbContext, ICombProvider combProvider, EntitiesRepository entitiesRepository) : base(dbContext)
    {
        // Sets the command's save strategy to the OnEntry value instead of leaving it at the
        // default.
        CommonArgs.SaveChangesStrategy = SaveChangesStrategies.OnEntry;
        this.combProvider = combProvider;
        this.entitiesRepository = entitiesRepository;
    }

    protected override IQueryable<Order> GetQuery()
        => DbContext.Orders.Include(o => o.OrderTransactions)
            .Where(o => o.IssueTypeCode == videoIdentificationIssueTypeCode
                && o.VideoIdentificationValidationQueueEnterDateUtc != null
                && !o.OrderTransactions.Any(t => t.SubtypeCode == completedSubtypeCode));

    protected override async Task RunEntryAsync(Order order)
    {
        // The event check is made separately from the transaction filter, because an order can
        // have the event without the transaction; in that case only the transaction is added.
        var completedEventExists = await DbContext.Events.AnyAsync(e => e.EntityTypeCode == orderEntityTypeCode && e.EntityId == order.Id && e.TypeCode == completedEventCode);

        if (!completedEventExists)
        {
            entitiesRepository.AddEvent(
                null,
                EventTypes.OrderVideoIdentificationCompleted,
                order,
                $"Session: {order.VideoIdentificationSessionId}"
            );
        }

        // The type is looked up from the subtype so the two always match. The date is the order's
        // validation queue enter date, and the quantity is fixed at 1.
        DbContext.OrderTransactions.Add(new OrderTransaction
        {
            Id = combProvider.Create(),
            OrderId = order.Id,
            Type = OrderTransactionTypes.SubtypeToType[OrderTransactionSubtype.VideoIdentificationCompleted],
            Subtype = OrderTransactionSubtype.VideoIdentificationCompleted,
            Date = order.VideoIdentificationValidationQueueEnterDate!.Value,
            Quantity = 1
        });
    }
}
