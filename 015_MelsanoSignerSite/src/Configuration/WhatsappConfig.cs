namespace Melsano.Signer.Site.Configuration;

public class WhatsappConfig
{
    /// <summary>
    /// With the default of 300, reminders are at least five minutes apart.
    /// </summary>
    public int MinimumWaitTimeBetweenRemindersInSeconds { get; set; } = 300;
    public Dictionary<string, string> TemplateMapping { get; set; }
    public bool EnableSendingRemindersViaLinkSharingOption { get; set; }
    /// <summary>The messaging API's base address, the sending phone number's id and the access token the sender posts with.</summary>
    public string Endpoint { get; set; }
    public string PhoneNumberId { get; set; }
    public string AccessToken { get; set; }
}
