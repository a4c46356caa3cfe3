/*
 * Binds BlobStorageOptions from configuration: the default, unnamed options come from the root
 * section, while named options come from the child section with that name, which must exist.
 */
using System;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.BlobStorage
{
    class BlobStorageConfigurator: IConfigureNamedOptions<BlobStorageOptions>
    {
        private readonly IConfigurationSection rootConfigSection;

        public BlobStorageConfigurator(IConfigurationSection configSection)
        {
            this.rootConfigSection = configSection;
        }

        /// <summary>
        /// The unnamed overload is routed through the named one with the default name.
        /// </summary>
        public void Configure(BlobStorageOptions options) => this.Configure(Options.DefaultName, options);

        public void Configure(string name, BlobStorageOptions options)
        {
            IConfigurationSection configSection;
            if (name == Options.DefaultName)
            {
                configSection = this.rootConfigSection;
            }
            else
            {
                configSection = rootConfigSection.GetSection(name);
                // A name with no matching child section, such as "Archive" when only "FileSystem"
                // exists, throws instead of leaving the options unbound.
                if (!configSection.Exists())
                    throw new InvalidOperationException($"Bad BlobStorage service: '{name}'");
            }
            configSection.Bind(options);
            // Use config item name as fallback for the provider type
            if (string.IsNullOrEmpty(options.Type) && name != Options.DefaultName)
                options.Type = name;
        }
    }
}
