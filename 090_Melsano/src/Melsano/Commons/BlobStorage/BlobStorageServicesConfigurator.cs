using System.Linq;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Each child section that is itself a section (not a plain value) names a blob storage service.
    /// </summary>
    class BlobStorageServicesConfigurator : IConfigureOptions<BlobStorageServicesOptions>
    {
        private readonly IConfigurationSection configSection;

        public BlobStorageServicesConfigurator(IConfigurationSection configSection)
        {
            this.configSection = configSection;
        }

        public void Configure(BlobStorageServicesOptions options)
        {
            foreach (var child in this.configSection.GetChildren().Where(c => c.GetChildren().Any()))
            {
                if (!options.NamedServices.Contains(child.Key))
                    options.NamedServices.Add(child.Key);
            }
        }
    }
}
