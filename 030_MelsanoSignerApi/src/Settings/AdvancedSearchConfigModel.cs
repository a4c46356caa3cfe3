namespace Melsano.Signer.Api.Settings;

/// <summary>
/// Each Default flag sets the starting state of the option that the matching Allow flag lets the
/// user change.
/// </summary>
public class AdvancedSearchConfigModel
{
    /// <summary>
    /// Negative flag: its false default leaves advanced search available.
    /// </summary>
    public bool Disabled { get; set; }

    /// <summary>
    /// If true, allows the user to choose whether to include contacts in the search results.
    /// </summary>
    public bool AllowIncludeContacts { get; set; }

    /// <summary>
    /// Defines whether the option to include contacts in the search results is enabled by default.
    /// </summary>
    public bool DefaultIncludeContacts { get; set; }

    /// <summary>
    /// If true, allows the user to choose whether to include external users in the search results.
    /// </summary>
    public bool AllowIncludeExternalUsers { get; set; }

    /// <summary>
    /// Defines whether the option to include external users in the search results is enabled by default.
    /// </summary>
    public bool DefaultIncludeExternalUsers { get; set; }
}
