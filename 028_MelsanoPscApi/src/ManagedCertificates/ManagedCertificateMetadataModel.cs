/*
 * Returns certificate metadata as an ordered list of label and value pairs, in which labels may
 * repeat.
 */
using System.Collections.Generic;

namespace Melsano.Psc.Api.ManagedCertificates
{
    public class ManagedCertificateMetadataModel
    {
        public List<ManagedCertificateMetadata> Metadata { get; set; }
    }

    public class ManagedCertificateMetadata
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
