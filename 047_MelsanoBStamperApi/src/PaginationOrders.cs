/*
 * Sets the sort direction for paged searches; Asc is 0 and therefore the default.
 */
namespace Melsano.BStamper.Api
{
    public enum PaginationOrders
    {
        Asc = 0,
        Desc = 1
    }
}
