namespace Melsano.Signer.Site.Classes;

/// <summary>
/// A formatted e-mail: subject and HTML content (written from its callers: the mail formatters
/// fill it, the user and notification services send it).
/// </summary>
public class FormattedMailMessage
{
    public string Subject { get; set; }
    public string Content { get; set; }
}
