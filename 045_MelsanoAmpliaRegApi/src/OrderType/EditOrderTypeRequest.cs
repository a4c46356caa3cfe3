/*
 * Adds nothing to CreateOrderTypeRequest, so edits take the same fields.
 */
namespace Melsano.AmpliaReg.Api.OrderType
{
    public class EditOrderTypeRequest : CreateOrderTypeRequest
    {
    }
}
