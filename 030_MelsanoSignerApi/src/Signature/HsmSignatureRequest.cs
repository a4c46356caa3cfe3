using Melsano.Signer.Api.DocumentMark;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Signs a workflow step with an HSM certificate. Signature placement follows
/// ISignaturePositionRequest: one position, a list of positions, and per-page initials positions.
/// CertificateId has no Required attribute here, so an omitted value deserializes to Guid.Empty.
/// DisableNotifications defaults to false, so notifications go out unless the caller opts out.
/// </summary>
public class HsmSignatureRequest : ISignaturePositionRequest
{
    /// <summary>
    /// Workflow step id.
    /// </summary>
    [Required]
    public Guid FlowActionId { get; set; }

    /// <summary>
    /// Position in document to draw the signature image
    /// </summary>
    public DocumentMarkPositionModel SignaturePosition { get; set; }

    /// <summary>
    /// Positions in the document to draw the signature image.
    /// </summary>
    public List<DocumentMarkPositionModel> SignaturePositions { get; set; }

    /// <summary>
    /// Positions in the document to draw the signature image per page using initials.
    /// </summary>
    public List<DocumentMarkPositionModel> SignatureInitialsPositions { get; set; }


    /// <summary>
    /// Custom signature image
    /// </summary>
    public SignatureImageUploadModel SignatureImage { get; set; }

    /// <summary>
    /// Custom initials image
    /// </summary>
    public ImageUploadModel InitialsImage { get; set; }

    /// <summary>
    /// Id of HSM certificate.
    /// </summary>
    public Guid CertificateId { get; set; }

    /// <summary>
    /// Signature evidences sent by client (not by startSignature endpoint)
    /// </summary>
    public SignatureEvidencesFromClientModel Evidences { get; set; }

    /// <summary>
    /// HSM pin.
    /// </summary>
    public string HsmPin { get; set; }

    /// <summary>
    /// Offset of user time zone in relation to UTC.
    /// </summary>
    public int? UserTimeZoneOffset { get; set; }

    /// <summary>
    /// If true, account users will not receive notifications about the signature.
    /// This property can be used to avoid notifications being sent for tests and development environments.
    /// </summary>
    public bool DisableNotifications { get; set; }
}
