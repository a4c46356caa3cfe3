/*
 * Holds the query, offset, limit and order for paged searches. An unset request gives offset 0,
 * limit 10 and Asc order.
 */
namespace Melsano.BStamper.Api
{
    public class PaginatedSearchParams
    {
        public const int DefaultLimit = 10;

        public string? Q { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; } = DefaultLimit;
        public PaginationOrders Order { get; set; }
    }
}
