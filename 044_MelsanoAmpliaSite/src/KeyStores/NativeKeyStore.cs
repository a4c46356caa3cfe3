/*
 * Opens a native key store by wrapping its configuration in a new NativeKeyStoreCsp, returned
 * synchronously.
 */
namespace Melsano.Amplia.Site.KeyStores
{
    /// <summary>
    /// Key store in Native
    /// </summary>
    public class NativeKeyStore : BaseKeyStore<NativeKeyStoreConfig>
    {

        public override Task<IKeyStoreCsp> ConnectRootAsync()
        {
            // Task.FromResult gives an already completed task, so awaiting callers continue
            // without waiting.
            return Task.FromResult((IKeyStoreCsp)new NativeKeyStoreCsp(this.Config));
        }

    }

}
