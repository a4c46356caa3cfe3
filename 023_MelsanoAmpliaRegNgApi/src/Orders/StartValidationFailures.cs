/*
 * Single failure, OrderCannotStartValidation, valued 1 so that 0 stays unnamed.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public enum StartValidationFailures
    {
        OrderCannotStartValidation = 1
    }
}
