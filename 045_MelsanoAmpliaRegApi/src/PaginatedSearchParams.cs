/*
 * Paging input: Offset defaults to 0, and Limit defaults to DefaultLimit, 10, unless the caller
 * sets it.
 */
namespace Melsano.AmpliaReg.Api
{
    public class PaginatedSearchParams
    {
        public const int DefaultLimit = 10;

        public string Q { get; set; }
        public int Offset { get; set; }
        public int Limit { get; set; } = DefaultLimit;
        public PaginationOrders Order { get; set; }
    }
}
