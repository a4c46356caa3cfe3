namespace Melsano.Signer.Api;

/// <summary>
/// What are we doing with this batch?
/// </summary>
public enum BatchTypes
{
    /// <summary>
    /// Creating Key & Certificate
    /// </summary>
    Generation = 1,

    /// <summary>
    /// Signing with Key & Certificate
    /// </summary>
    Signature = 2,

    /// <summary>
    /// Electronic signature
    /// </summary>
    ElectronicSignature = 3
}
