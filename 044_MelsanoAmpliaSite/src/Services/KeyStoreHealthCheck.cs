/*
 * Checks that the configured key's key store can be reached. With no key id configured it returns
 * without checking. Otherwise it loads the key, resolves the key store of the key's partition,
 * opens a root connection and requests the key's info. Any failure surfaces as an exception from
 * CheckHealthAsync, and cancellation is checked between steps.
 */
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Services
{

    public class KeyStoreHealthCheck : IHealthCheck
    {
        private readonly IOptions<AppHealthCheckConfig> healthCheckConfig;
        private readonly IKeyStoreProvider keyStoreProvider;
        private readonly KeyService keyService;


        public KeyStoreHealthCheck(
            IOptions<AppHealthCheckConfig> healthCheckConfig,
            IKeyStoreProvider keyStoreProvider,
            KeyService keyService
        )
        {
            this.healthCheckConfig = healthCheckConfig;
            this.keyStoreProvider = keyStoreProvider;
            this.keyService = keyService;
        }


        public string Name { get => "KeyStore"; }


        public async Task CheckHealthAsync(HealthCheckContext context, CancellationToken ct)
        {
            if (!healthCheckConfig.Value.KeyId.HasValue)
            {
                //nothing configured for the key store health check
                return;
            }
            ct.ThrowIfCancellationRequested();

            //get the key to be checked among all existing keys
            SigningKey key = await keyService.GetKeyAsync(healthCheckConfig.Value.KeyId.Value);

            ct.ThrowIfCancellationRequested();

            //perfom a GetKeyInfo operation on the key
            IKeyStore keyStore = keyStoreProvider.GetKeyStore(key.Partition.KeyStore);
            ct.ThrowIfCancellationRequested();

            using IKeyStoreCsp csp = await keyStore.ConnectRootAsync();
            ct.ThrowIfCancellationRequested();
            // The returned info is discarded, so only whether the call succeeds matters.
            await csp.GetKeyInfoAsync(key.GetKeyStoreParameters());
        }

    }
}
