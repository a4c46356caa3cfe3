/*
 * Order list filters over confirmation and video identification queues, valued 0 to 3.
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum OrderFilterTypes
    {
        ConfirmationQueue,
        ConfirmationQueueImminentDeadline,
        ConfirmationQueueDeadlineExpired,
        VideoIdentificationQueue
    }
}
