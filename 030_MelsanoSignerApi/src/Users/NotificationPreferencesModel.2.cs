namespace Melsano.Signer.Api.Users
{
    /// <summary>
    /// Per-user notification settings, currently only the language.
    /// </summary>
    public class NotificationPreferencesModel
    {

        public NotificationLanguage NotificationLanguage { get; set; }

    }

}
