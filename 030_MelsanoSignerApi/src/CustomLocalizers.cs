namespace Melsano.Signer.Api
{
    /// <summary>
	/// The enumeration of localizers defined in an external signer configuration file.
    /// </summary>
    public enum CustomLocalizers
    {
        /// <summary>
        /// The name of the localizer to override the default objects that implement the <see cref="Melsano.RDBMS.API.Abstractions.IMailFormatter"/> interface.
        /// </summary>
        MailFormatter,
        /// <summary>
        /// The name of the localizer to override the default objects that implement the <see cref="Melsano.RDBMS.API.Abstractions.INotificationRepository"/> interface.
        /// </summary>
        NotificationRepository,
        /// <summary>
        /// The name of the localizer to override the default objects that implement the <see cref="Melsano.RDBMS.API.Abstractions.INotificationService"/> interface.
        /// </summary>
        NotificationService
    }
}
