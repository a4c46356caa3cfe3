/*
 * Response carrying the number of a similar order as a string.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class GetLatestSimilarOrderResponse
    {
        public string LatestSimilarOrderNumber { get; set; }
    }
}
