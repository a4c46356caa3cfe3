namespace Melsano.Amplia.Site.KeyStores;

/// <summary>
/// Represents a key store partition
/// </summary>
public interface IKeyStorePartitionInfo
{
    /// <summary>
    /// The partition name
    /// </summary>
    string Name { get; }

    /// <summary>
    /// The partition's protected state
    /// </summary>
    string ProtectedState { get; set; }
}
