/*
 * Advanced search settings, where the external-user options default to false and the contact
 * options default to true.
 */
namespace Melsano.Signer.Site.Configuration;

public class AdvancedSearchConfig
{
    public bool Disabled { get; set; }
    public bool AllowIncludeExternalUsers { get; set; }
    public bool DefaultIncludeExternalUsers { get; set; }
    public bool AllowIncludeContacts { get; set; } = true;
    public bool DefaultIncludeContacts { get; set; } = true;
}
