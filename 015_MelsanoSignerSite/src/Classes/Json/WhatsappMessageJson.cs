namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// A WhatsApp template message as the notification content stores it.
/// </summary>
public class WhatsappMessageJson
{
    public string TemplateName { get; set; }

    public string LanguageCode { get; set; }

    /// <summary>
    /// Values of the template's header variables, if it has any.
    /// </summary>
    public List<string> HeaderParameters { get; set; }

    public List<string> BodyParameters { get; set; }

    public string ButtonUrlParameter { get; set; }
}
