namespace Melsano.Signer.Site.Services;

/// <summary>
/// The body posted to the push-notification service for one device.
/// </summary>
public class PushNotificationModel
{
    public string DeviceToken { get; set; }

    public string Subject { get; set; }

    public string Content { get; set; }

    public string ActionUrl { get; set; }
}
