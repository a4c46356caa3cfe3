using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// A webhook as the services use it (built from the Webhook row, or read from the legacy
/// settings file): where and how to deliver, which events, and its suspension state (written from
/// its callers).
/// </summary>
public class WebhookJson
{
    public Guid Id { get; set; }
    public string Url { get; set; }
    public WebhookAuthenticationTypes AuthType { get; set; }
    public string Token { get; set; }
    public bool IsPaused { get; set; }
    public int? MaxFailuresPerHour { get; set; }
    public List<string> SuspensionNotificationEmails { get; set; } = [];
    public DateTimeOffset? SuspensionClearedAt { get; set; }
    public DateTimeOffset? SuspensionNotifiedAt { get; set; }
    public List<WebhookTypes> EventTypes { get; set; } = [];
    public bool UnavailabilityAlertsEnabled { get; set; }
    public DateTimeOffset? UnavailableSince { get; set; }

    /// <summary>
    /// Null for webhooks kept with the legacy timeout.
    /// </summary>
    public int? TimeoutSeconds { get; set; }

    /// <summary>
    /// A webhook without event types takes every event, as the Webhook row stores no types then.
    /// </summary>
    public bool Accepts(WebhookTypes type) => EventTypes == null || EventTypes.Count == 0 || EventTypes.Contains(type);
}

/// <summary>
/// The organization's webhook settings file: version 1 held one webhook (Url, AuthType, Token),
/// version 2 a list.
/// </summary>
public class WebhookSettingsJson
{
    public WebhookSettingsJson() { }

    /// <summary>
    /// The single webhook of the settings requested (the billing webhook's URL and authentication).
    /// </summary>
    public WebhookSettingsJson(WebhookSettingsData settings)
    {
        Url = settings.Url;
        AuthType = settings.AuthType;
        Token = settings.Token;
    }

    public string Version { get; set; } = "2";
    public string Url { get; set; }
    public WebhookAuthenticationTypes AuthType { get; set; }
    public string Token { get; set; }
    public List<WebhookJson> Webhooks { get; set; } = [];
}
