/*
 * Reasons order creation can fail; its single value is zero, the enum's default.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public enum OrderCreateFailures
    {
        NumberAlreadyExists = 0
    }
}
