namespace Melsano.Amplia.Site.KeyStores.Kryptus.Kmip;

/// <summary>
/// Possible key states
/// </summary>
public enum KmipStates
{
    /// <summary>
    /// These are KMIP key lifecycle states. Only Active keys are usable for cryptographic
    /// operations.
    /// </summary>
    PreActive = 1,
    Active = 2,
    Deactivated = 3,
    Compromised = 4,
    Destroyed = 5,
    DestroyedCompromised = 6
}
