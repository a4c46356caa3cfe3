/*
 * User notification preference holding only the chosen NotificationLanguage.
 */
namespace Melsano.Signer.Api.Users
{
    public class NotificationPreferencesModel
    {
        public NotificationLanguage NotificationLanguage { get; set; }
    }
}
