using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Melsano.DataAnnotations;

namespace Melsano.Signer.Api;

/// <summary>
/// What are the certificate types?
/// </summary>
public enum CertificateTypes
{
    /// <summary>
    /// Certificate Standard A1: Software generated key (pair)
    /// </summary>
    [Code("A1")] 
    A1 = 1,

    /// <summary>
    /// Certificate Standard A2: Thumbdrive cryptographic device
    /// </summary>
    [Code("A2")] 
    A2 = 2,

    /// <summary>
    /// Certificate Standard A3: SmartCard cryptographic device
    /// </summary>
    [Code("A3")] 
    A3 = 3,

    /// <summary>
    /// Certificate Standard A4: HSM cryptographic device
    /// </summary>
    [Code("A4")]
    A4 = 4,

    /// <summary>
    /// Server Standard S1: Software generated key (pair)
    /// </summary>
    [Code("S1")]
    S1 = 5,

    /// <summary>
    /// Server Standard S2: Thumbdrive cryptographic device
    /// </summary>
    [Code("S2")]
    S2 = 6,

    /// <summary>
    /// Server Standard S3: SmartCard cryptographic device
    /// </summary>
    [Code("S3")]
    S3 = 7,
    /// <summary>
    /// Server Standard S4: HSM cryptographic device
    /// </summary>
    [Code("S4")]
    S4 = 8,

    /// <summary>
    /// Server Standard T3: Multi-domain, SmartCard device
    /// </summary>
    [Code("T3")]
    T3 = 9,

    /// <summary>
    /// Server Standard T4: Multi-domain device
    /// </summary>
    [Code("T4")]
    T4 = 10,
}
