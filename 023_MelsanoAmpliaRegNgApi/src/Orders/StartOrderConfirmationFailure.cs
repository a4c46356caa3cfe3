/*
 * Confirmation start failures numbered from 0, so OrderIsNotPendingConfirmation is also the
 * default and ConfirmationDeadlineExceeded is 4.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public enum StartOrderConfirmationFailure
    {
        OrderIsNotPendingConfirmation = 0,
        ConfirmationAgentHasToBeDifferentFromValidationAgent,
        InConfirmationByAnotherAgent,
        OrderNotFound,
        ConfirmationDeadlineExceeded
    }
}
