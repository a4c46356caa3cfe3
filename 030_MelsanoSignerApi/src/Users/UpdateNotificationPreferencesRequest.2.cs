namespace Melsano.Signer.Api.Users
{
    /// <summary>
    /// Changes the language used for notifications.
    /// </summary>
    public class UpdateNotificationPreferencesRequest
    {
        /// <summary>
        /// Idioma utilizado nos emails.
        /// </summary>
        public NotificationLanguage NotificationLanguage { get; set; }
        
    }
}
