namespace Melsano.Signer.Site.Services;

/// <summary>
/// Sends push notifications to user devices.
/// </summary>
public interface IPushNotificationSender
{
    /// <summary>
    /// Sends a push notification to the specified device.
    /// </summary>
    /// <param name="deviceToken">The device token.</param>
    /// <param name="subject">The notification title.</param>
    /// <param name="content">The notification body.</param>
    /// <param name="actionUrl">Optional URL associated with the notification.</param>
    Task SendAsync(string deviceToken, string subject, string content, string actionUrl = null);
}
