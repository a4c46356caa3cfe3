/*
 * Balance expressed as one integer count, RemainingTransactions.
 */
namespace FendaVan.Servicos.Api.Transactions
{
    public class BalanceModel
    {
        public int RemainingTransactions { get; set; }
    }
}
