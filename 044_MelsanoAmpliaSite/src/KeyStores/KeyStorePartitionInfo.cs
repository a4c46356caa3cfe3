/*
 * Pairs a partition name, fixed after construction, with a protected-state string callers can
 * change.
 */
namespace Melsano.Amplia.Site.KeyStores;

public class KeyStorePartitionInfo : IKeyStorePartitionInfo
{
    public string Name { get; private set; }
    public string ProtectedState { get; set; }

    public KeyStorePartitionInfo(string name, string state)
    {
        this.Name = name;
        this.ProtectedState = state;
    }
}
