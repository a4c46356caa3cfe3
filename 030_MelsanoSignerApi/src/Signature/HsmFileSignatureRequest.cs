using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Signs a standalone file with an HSM certificate. Unlike the fast requests, it has no folder,
/// organization, title or notification options.
/// </summary>
public class HsmFileSignatureRequest
{
    /// <summary>
    /// File content to sign.
    /// </summary>
    [Required]
    public SignatureFileModel File { get; set; }

    /// <summary>
    /// Id of HSM certificate.
    /// </summary>
    [Required]
    public Guid CertificateId { get; set; }

    /// <summary>
    /// HSM pin.
    /// </summary>
    public string HsmPin { get; set; }

    /// <summary>
    /// Offset of user time zone in relation to UTC.
    /// </summary>
    public int? UserTimeZoneOffset { get; set; }
}
