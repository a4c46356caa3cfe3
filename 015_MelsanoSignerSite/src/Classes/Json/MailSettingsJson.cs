namespace Melsano.Signer.Site.Classes.Json;

/// <summary>
/// Mail settings of an organization (colors, logo, support address), stored as JSON.
/// </summary>
public class MailSettingsJson
{
    public string ThemeColor { get; set; }

    public string ThemeLinkColor { get; set; }

    public string ButtonBackgroundColor { get; set; }

    public string ButtonTextColor { get; set; }

    public string SupportEmailAddress { get; set; }

    public string EmailSubjectPrefix { get; set; }

    public string EmailExtraContent { get; set; }

    public string LogoStorageId { get; set; }

    public string LogoName { get; set; }

    public string LogoMimeType { get; set; }
}
