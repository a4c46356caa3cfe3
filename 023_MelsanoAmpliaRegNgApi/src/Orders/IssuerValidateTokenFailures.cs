/*
 * Token validation failures: InvalidToken is 1, and the order-status failure is 2.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public enum IssuerValidateTokenFailures
    {
        InvalidToken = 1,
        OrderIsNotWaitingVideoIdentification
    }
}
