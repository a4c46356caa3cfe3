/*
 * Search paging input: Q text, Offset defaulting to 0 and Limit defaulting to 10 items.
 */
namespace FendaVan.Servicos.Api
{
    public class PaginatedSearchParams
    {
        public string Q { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; } = 10;
        public PaginationOrders Order { get; set; }
    }
}
