using System.Collections.Generic;

namespace Melsano.Amplia.Api.ManagedCertificates
{
    /// <summary>
    /// A name and value tag; Labels maps resource labels to their values.
    /// </summary>
    public class ManagedCertificateMetadata
    {
        /// <summary>
        /// The tag name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The tag value.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// The tag resource labels, correspondent to truncated URLs.
        /// </summary>
        public Dictionary<string, string> Labels { get; set; }
    }
}
