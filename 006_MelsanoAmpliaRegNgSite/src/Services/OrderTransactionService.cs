using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Abstractions;
using RT.Comb;

namespace Melsano.AmpliaRegNg.Site.Services;

/// <summary>
/// Service for creating OrderTransaction records.
/// </summary>
public class OrderTransactionService
{
    private readonly AppDbContext dbContext;
    private readonly ICombProvider combProvider;
    private readonly ITimeProvider timeProvider;

    public OrderTransactionService(
        AppDbContext dbContext,
        ICombProvider combProvider,
        ITimeProvider timeProvider)
    {
        this.dbContext = dbContext;
        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Adds a new OrderTransaction to the database.
    /// The type is automatically derived from the subtype using the subtype-to-type mapping.
    /// </summary>
    public OrderTransaction AddOrderTransaction(
        Order order,
        OrderTransactionSubtype subtype,
        int quantity = 1)
    {
        // The type always comes from the subtype mapping, so the two cannot disagree.
        var type = OrderTransactionTypes.SubtypeToType[subtype];

        var transaction = new OrderTransaction
        {
            Id = combProvider.Create(),
            OrderId = order.Id,
            Type = type,
            Subtype = subtype,
            Date = timeProvider.Now,
            Quantity = quantity,
        };

        // The transaction is only added to the context. It is persisted when the caller calls
        // SaveChangesAsync.
        dbContext.OrderTransactions.Add(transaction);

        return transaction;
    }
}
