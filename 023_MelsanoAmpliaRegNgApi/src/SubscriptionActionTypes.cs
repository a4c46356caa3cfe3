/*
 * Subscription actions valued 1 (Enable) through 5 (AccreditationCancel).
 */
namespace Melsano.AmpliaRegNg.Api
{
    public enum SubscriptionActionTypes
    {
        Enable = 1,
        Disable,
        Suspend,
        AccreditationApprove,
        AccreditationCancel
    }
}
