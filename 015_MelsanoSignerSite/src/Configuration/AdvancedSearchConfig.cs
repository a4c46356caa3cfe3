namespace Melsano.Signer.Site.Configuration;

/// <summary>
/// Only the two contact options default to true; Disabled and both external-user options default to
/// false when they are left out of configuration.
/// </summary>
public class AdvancedSearchConfig
{
    /// <summary>
    /// If true, disables showing a form to enable advanced search
    /// </summary>
    public bool Disabled { get; set; }

    /// <summary>
    /// If true, allows users to enable searching different action types (external users assigned action, sign as company, sign as legal guardian)
    /// </summary>
    public bool AllowIncludeExternalUsers { get; set; }

    /// <summary>
    /// If true, by default includes documents by external users assigned actions in the document search
    /// </summary>
    public bool DefaultIncludeExternalUsers { get; set; }

    /// <summary>
    /// If true, allows users to include contacts in the document search
    /// </summary>
    public bool AllowIncludeContacts { get; set; } = true;

    /// <summary>
    /// If true, by default includes documents shared by contacts in the document search
    /// </summary>
    public bool DefaultIncludeContacts { get; set; } = true;
}
