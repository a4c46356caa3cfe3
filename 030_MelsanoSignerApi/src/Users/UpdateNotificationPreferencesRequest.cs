/*
 * Sets the notification language; matches NotificationPreferencesModel field for field.
 */
namespace Melsano.Signer.Api.Users
{
    public class UpdateNotificationPreferencesRequest
    {
        public NotificationLanguage NotificationLanguage { get; set; }
    }
}
