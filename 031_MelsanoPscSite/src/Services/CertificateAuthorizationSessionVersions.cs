/*
 * Newtonsoft writes this version as its name, for example "V0", not as a number.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Melsano.Psc.Site.Services;

[JsonConverter(typeof(StringEnumConverter))]
public enum CertificateAuthorizationSessionVersions {
    V0,
}
