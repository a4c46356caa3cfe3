using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Client-certificate variant. The DER certificate bytes travel as base64 in JSON.
/// </summary>
public class StartFastSignatureRequest : BaseStartFastSignatureRequest
{
    /// <summary>
    /// Certificate file in DER binary.
    /// </summary>
    [Required]
    public byte[] Certificate { get; set; }

    /// <summary>
    /// Id of a personal attribute certificate to attach to the signature.
    /// </summary>
    public Guid? AttributeCertificateId { get; set; }
}
