namespace Melsano.Spa.Api
{
    /// <summary>
    /// Asc is 0, so an unset order defaults to ascending.
    /// </summary>
    public enum PaginationOrders
    {
        /// <summary>
        /// Ascending order.
        /// </summary>
        Asc,

        /// <summary>
        /// Descending order.
        /// </summary>
        Desc,

        // The engine's names for the same two orders.
        Ascending = Asc,

        Descending = Desc,
    }
}
