/*
 * Order holder update result carrying only UpdateOrderHolderFailures through FailableResponse.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class UpdateOrderHolderFailableResponse : FailableResponse<UpdateOrderHolderFailures>
    {
    }
}
