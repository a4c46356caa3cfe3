/*
 * Names three custom localizers; members are numbered 0 to 2 by default.
 */
namespace Melsano.Signer.Api
{
    public enum CustomLocalizers
    {
        MailFormatter,
        NotificationRepository,
        NotificationService
    }
}
