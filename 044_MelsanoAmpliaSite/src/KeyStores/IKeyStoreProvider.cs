namespace Melsano.Amplia.Site.KeyStores;

/// <summary>
/// A class providing key stores
/// </summary>
public interface IKeyStoreProvider
{
    /// <summary>
    /// Finds a key store by name or returns null if not found
    /// </summary>
    IKeyStore? FindKeyStore(string name);
        
    /// <summary>
    /// Gets a key store. Throws exception if not found
    /// </summary>
    IKeyStore GetKeyStore(string name); 
}
