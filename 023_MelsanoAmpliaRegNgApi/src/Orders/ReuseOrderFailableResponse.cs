/*
 * Order reuse result carrying only ReuseOrderFailures through FailableResponse.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class ReuseOrderFailableResponse : FailableResponse<ReuseOrderFailures>
    {
    }
}
