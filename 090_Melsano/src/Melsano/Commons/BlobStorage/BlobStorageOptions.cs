using System.Collections.Generic;

namespace Melsano.Commons.BlobStorage
{
    /// <summary>
    /// Options of one blob storage service: the provider type that serves it ("FileSystem", "Azure", "AwsS3" ...).
    /// The provider's own options are bound from the same configuration section.
    /// </summary>
    public class BlobStorageOptions
    {
        public string Type { get; set; }
    }

    /// <summary>
    /// The named blob storage services besides the default one (one child section each).
    /// </summary>
    public class BlobStorageServicesOptions
    {
        public List<string> NamedServices { get; set; } = new List<string>();
    }
}
