/*
 * Single queue failure, explicitly 0, which is also the default value.
 */
namespace Melsano.AmpliaRegNg.Api.Orders
{
    public enum StartVideoIdentificationValidationFromQueueFailure
    {
        NoOrderWaitingValidation = 0,
    }
}
