using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration
{
    /// <summary>
    /// Custom texts localization configuration
    /// </summary>
    public class CustomResourcesConfig
    {

        /// <summary>
        /// Gets or sets the custom texts localization
        /// </summary>
        public Dictionary<CustomLocalizers, ResourceLocalizer> Localizers { get; set; }

    }

    /// <summary>
    /// Localizer resource with a value for each localization type, same idea of the localization resource in code
    /// </summary>
    public class ResourceLocalizer
    {
        /// <summary>
        /// Each resource name maps to one set of texts: a Default value plus one value each for pt,
        /// en and es.
        /// </summary>
        public Dictionary<string, LocalizableResource> Resources { get; set; }
    }

    public class LocalizableResource
    {
        public string Default { get; set; }
        public string pt { get; set; }
        public string en { get; set; }
        public string es { get; set; }
    }
}
