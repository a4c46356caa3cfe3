/*
 * Builds an ICAService for a CA entity, indexed by the CA's id. It uses the key store of the CA
 * key's partition, the key parameters decoded from JSON, and the CA certificate bytes read from
 * the store.
 */
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using System;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.Services;

public class CAServiceFactory : ServiceFactory<ICAService, CA, Guid>, ICAServiceFactory
{
    private readonly IKeyStoreProvider keyStoreProvider;
    private readonly ICACertificateStore caCertificateStore;


    public CAServiceFactory(IKeyStoreProvider keyStoreProvider, ICACertificateStore caCertificateStore)
    {
        this.keyStoreProvider = keyStoreProvider;
        this.caCertificateStore = caCertificateStore;
    }


    protected override Guid GetIndex(CA ca) => ca.Id;

    protected override ICAService CreateService(CA ca)
    {
        var keyStore = keyStoreProvider.GetKeyStore(ca.Key.Partition.KeyStore);
        var keyParams = KeyStoreParameters.DecodeJson(ca.Key.KeyStoreParametersJson);
        // CreateService is synchronous, so the async store read runs on the thread pool and the
        // caller blocks until it returns.
        var certBytes = Task.Run(() => caCertificateStore.GetAsync(ca)).GetAwaiter().GetResult();

        return new CAService(keyStore, keyParams, certBytes);
    }
}
