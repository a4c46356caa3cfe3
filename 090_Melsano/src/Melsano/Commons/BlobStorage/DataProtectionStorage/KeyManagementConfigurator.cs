/*
 * Sets the key ring's XML repository whenever KeyManagementOptions are configured.
 */
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.BlobStorage.DataProtectionStorage
{
    /// <summary>
    /// Points the data protection key ring at <see cref="BlobStorageXmlRepository"/>.
    /// </summary>
    class KeyManagementConfigurator : IConfigureOptions<KeyManagementOptions>
    {
        private readonly IServiceScopeFactory scopeFactory;
        private readonly IOptions<DataProtectionBlobStorageOptions> options;

        public KeyManagementConfigurator(IServiceScopeFactory scopeFactory, IOptions<DataProtectionBlobStorageOptions> options)
        {
            this.scopeFactory = scopeFactory;
            this.options = options;
        }

        public void Configure(KeyManagementOptions options)
        {
            // The blob options are read here, so the repository keeps the values current at
            // configuration time. A new repository is created each time the options are
            // configured.
            options.XmlRepository = new BlobStorageXmlRepository(this.scopeFactory, this.options.Value);
        }
    }
}
