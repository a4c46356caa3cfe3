/*
 * Participant roles for notifications, numbered 0 to 3, with Signer as the default.
 */
namespace Melsano.Signer.Api
{
    public enum ParticipantNotificationType
    {
        Signer = 0,
        Approver = 1,
        Observer = 2,
        Owner = 3
    }
}
