/*
 * Block quote result holding a Success flag, a BlockQuoteFailReasons reason and a
 * NotaryServiceSummary model.
 */
using FendaVan.Servicos.Api.NotaryServices;

namespace FendaVan.Servicos.Api
{
    public class BlockQuoteResponse
    {
        public bool Success { get; set; }
        public BlockQuoteFailReasons Reason { get; set; }
        public NotaryServiceSummary Model { get; set; }
    }
}
