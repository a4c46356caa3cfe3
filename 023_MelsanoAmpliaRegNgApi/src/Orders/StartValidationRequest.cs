/*
 * Empty request body for starting a validation; it carries no fields.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public class StartValidationRequest
    {
    }
}
