/*
 * Maps a name to a dictionary of string metadata labels.
 */
using System.Collections.Generic;

namespace Melsano.Amplia.Site.Services.CertificateIssuing {
    public interface ICertificateIssuingMetadataProvider {
        Dictionary<string, string> GetMetadataLabels(string name);
    }
}
