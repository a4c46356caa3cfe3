namespace Melsano.Amplia.Site.KeyStores;

public static class KeyStoreCspExtensions
{
    /// <summary>
    /// Whether the CSP is connected to the root partition of the key store.
    /// </summary>
    public static bool IsRoot(this IKeyStoreCsp csp)
    {
        // A null or empty partition name means the root partition.
        return string.IsNullOrEmpty(csp.Partition);
    }
}
