using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Fast signature with an HSM-held certificate; the required file and the saving options come from
/// RemoteFastSignatureRequest.
/// </summary>
public class HsmFastSignatureRequest : RemoteFastSignatureRequest
{
    /// <summary>
    /// Id of HSM certificate.
    /// </summary>
    [Required]
    public Guid CertificateId { get; set; }

    /// <summary>
    /// Pin for HSM certificate authentication.
    /// </summary>
    public string HsmPin { get; set; }

    /// <summary>
    /// Optional attempt title.
    /// </summary>
    public string Title { get; set; }
}
