using System;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.BlobStorage.DataProtectionStorage;
using Microsoft.AspNetCore.DataProtection.KeyManagement;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.AspNetCore.DataProtection
{
    public static class BlobStorageDataProtectionBuilderExtensions
    {
        /// <summary>
        /// Configures the data protection system to persist keys to an Blob Storage location.
        /// </summary>
        /// <param name="builder">The <see cref="IDataProtectionBuilder"/> instance to modify.</param>
        /// <returns>A reference to <paramref name="builder"/> after it has been modified.</returns>
        public static IDataProtectionBuilder PersistKeysToBlobStorage(
            this IDataProtectionBuilder builder,
            Action<DataProtectionBlobStorageOptions> configureOptions = null)
        {
            if (configureOptions != null)
                builder.Services.Configure(configureOptions);

            // The key persistence itself is set up by this configurator when KeyManagementOptions
            // is built, so options passed here only take effect through it.
            builder.Services.AddSingleton<IConfigureOptions<KeyManagementOptions>, KeyManagementConfigurator>();
            
            return builder;
        }
    }
}
