/*
 * Configuration tree for custom texts: each CustomLocalizers key maps resource names to a Default
 * text plus pt, en and es variants.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Localization;
using System.Collections.Generic;

namespace Melsano.Signer.Site.Configuration
{

    public class CustomResourcesConfig
    {
        public Dictionary<CustomLocalizers, ResourceLocalizer> Localizers { get; set; }
    }
    public class ResourceLocalizer
    {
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
