using Melsano.Signer.Api;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// The e-mail addresses notified of a document, stored as JSON: Recipients with their language,
/// and Emails, the bare addresses older readers know.
/// </summary>
public class NotifiedEmailsJson
{
    public List<string>? Emails { get; set; }

    public List<NotifiedEmailJson>? Recipients { get; set; }
}

public class NotifiedEmailJson
{
    public string Email { get; set; }

    public NotificationLanguage? Language { get; set; }
}
