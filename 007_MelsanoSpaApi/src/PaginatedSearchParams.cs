namespace Melsano.Spa.Api 
{
    public class PaginatedSearchParams
    {
        public const int DefaultLimit = 10;

        public string Q { get; set; }
        /// <summary>
        /// Defaults to DefaultLimit, which is 10 items per page.
        /// </summary>
        public int Limit { get; set; } = DefaultLimit;
        public int Offset { get; set; }
        public string Cursor { get; set; }
        public PaginationOrders Order { get; set; }
        /// <summary>
        /// The sort direction the engine appends to its sort field ("asc" or "desc"); empty leaves the order unset.
        /// </summary>
        public string SortBy { get; set; }
    }
}
