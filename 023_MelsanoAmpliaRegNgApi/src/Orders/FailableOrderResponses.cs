using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Api.Orders
{
    /// <summary>
    /// Order creation that reports the known failures (OrderCreateFailures) instead of an error;
    /// on success it carries the created order's id and number.
    /// </summary>
    public class OrderCreateFailableResponse : FailableResponse<OrderCreateFailures>
    {
        public OrderCreateFailableResponse()
        {
        }

        public OrderCreateFailableResponse(OrderCreateResponse response)
        {
            Order = response;
        }

        public OrderCreateResponse Order { get; set; }
    }

    /// <summary>
    /// The issuer's own holder update, reporting the known failures instead of an error.
    /// </summary>
    public class IssuerUpdateOrderHolderFailableResponse : FailableResponse<IssuerUpdateOrderHolderFailures>
    {
    }

    /// <summary>
    /// The generated audit trail PDF, as a download link.
    /// </summary>
    public class GenerateAuditTrailResponse
    {
        public FileModel File { get; set; }
    }
}
