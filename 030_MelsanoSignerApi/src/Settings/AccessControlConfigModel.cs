namespace Melsano.Signer.Api.Settings;

/// <summary>
/// Both flags default to false when unset, which means signup is closed and personal accounts are
/// allowed.
/// </summary>
public class AccessControlConfigModel
{
    /// <summary>
    /// Controls if open signup is enabled in the application interface. When false, signup will only be possible
    /// via account invitation.
    /// </summary>
    public bool IsOpen { get; set; }

    /// <summary>
    /// Blocks personal accounts for this application. If true, only organizations will be able to sign in.
    /// </summary>
    public bool BlockPersonalAccounts { get; set; }
}
