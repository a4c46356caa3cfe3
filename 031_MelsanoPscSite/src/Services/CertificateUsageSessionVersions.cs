/*
 * Newtonsoft writes the version as its name, "V0" or "V1", not as a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Psc.Site.Services;

[JsonConverter(typeof(StringEnumConverter))]
public enum CertificateUsageSessionVersions {
    V0,
    V1    
}
