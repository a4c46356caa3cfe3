namespace Melsano.Signer.Api;

/// <summary>
/// Filter to select the organizations.
/// </summary>
public enum OrganizationType {
    /// <summary>
    /// Default organizations.
    /// </summary>
    Normal = 1,
    /// <summary>
    /// Organizations that only have one user as administrator.
    /// </summary>
    Personal,
    /// <summary>
    /// Organizations that are shared with the user.
    /// </summary>
    SharedWithMe,
    // Members the site uses that this version lacked (appended).
    Business,
    Subaccount
}
