/*
 * Adapts blob storage to the data protection key repository. Each call opens its own DI scope,
 * builds a provider for the configured storage name, and disposes it when done. Reading lists the
 * folder, sorts the blobs by name and loads each one as an XElement. Storing serializes the
 * element into a buffer and uploads it as the friendly name plus ".xml". The interface is
 * synchronous, so the async provider work runs on the thread pool and the caller blocks until it
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Commons.BlobStorage.DataProtectionStorage
{
    /// <summary>
    /// Stores data protection keys as XML blobs. The blob storage is scoped, so each call opens a scope of its own.
    /// Its provider is used directly, since the <see cref="BlobStorage"/> wrapper itself needs data protection.
    /// </summary>
    class BlobStorageXmlRepository : IXmlRepository
    {
        private readonly IServiceScopeFactory scopeFactory;
        private readonly DataProtectionBlobStorageOptions options;

        public BlobStorageXmlRepository(IServiceScopeFactory scopeFactory, DataProtectionBlobStorageOptions options)
        {
            this.scopeFactory = scopeFactory;
            this.options = options;
        }

        /// <summary>
        /// Task.Run keeps the awaited work off the caller's synchronization context before
        /// GetResult blocks on it.
        /// </summary>
        public IReadOnlyCollection<XElement> GetAllElements() => Task.Run(async () =>
        {
            using (var scope = this.scopeFactory.CreateScope())
            {
                var provider = getProvider(scope.ServiceProvider);
                try
                {
                    var elements = new List<XElement>();
                    // Sorting by name gives a stable order. Any blob in the folder that is not XML
                    // makes XElement.Load throw, which fails the whole read.
                    foreach (var blob in (await provider.ListFolderAsync(this.options.Folder)).OrderBy(b => b.Name))
                    {
                        using (var stream = await provider.OpenReadAsync(this.options.Folder, blob.Name))
                            elements.Add(XElement.Load(stream));
                    }
                    return (IReadOnlyCollection<XElement>)elements;
                }
                finally
                {
                    (provider as IDisposable)?.Dispose();
                }
            }
        }).GetAwaiter().GetResult();

        public void StoreElement(XElement element, string friendlyName) => Task.Run(async () =>
        {
            using (var scope = this.scopeFactory.CreateScope())
            {
                var provider = getProvider(scope.ServiceProvider);
                try
                {
                    var buffer = new MemoryStream();
                    element.Save(buffer);
                    // Rewinding is required; otherwise the upload would read from the end of the
                    // buffer and store nothing.
                    buffer.Position = 0;
                    // A key stored again under the same friendly name goes to the same blob name.
                    await provider.PutAsync(this.options.Folder, friendlyName + ".xml", buffer);
                }
                finally
                {
                    (provider as IDisposable)?.Dispose();
                }
            }
        }).GetAwaiter().GetResult();

        private IBlobStorageProvider getProvider(IServiceProvider services)
        {
            // A null BlobStorageName falls back to the default service, as the factory does.
            var name = this.options.BlobStorageName ?? Microsoft.Extensions.Options.Options.DefaultName;
            var blobOptions = services.GetRequiredService<Microsoft.Extensions.Options.IOptionsMonitor<BlobStorageOptions>>().Get(name);
            return services.GetRequiredService<BlobStorageProviderManager>().CreateProvider(services, name, blobOptions.Type);
        }
    }
}
