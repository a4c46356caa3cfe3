namespace Melsano.Signer.Site.Configuration;

public class WhatsappConfig
{
    /// <summary>
    /// With the default of 300, reminders are at least five minutes apart.
    /// </summary>
    public int MinimumWaitTimeBetweenRemindersInSeconds { get; set; } = 300;
    public Dictionary<string, string> TemplateMapping { get; set; }
    public bool EnableSendingRemindersViaLinkSharingOption { get; set; }
}
