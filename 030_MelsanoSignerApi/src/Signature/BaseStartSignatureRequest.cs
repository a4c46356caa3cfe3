using Melsano.Signer.Api.Clickwrap;
using Melsano.Signer.Api.DocumentMark;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Common payload for starting a workflow-step signature with a client certificate. Subclasses
/// decide how the step is named: by a required FlowActionId, or by a ticket with an optional step.
/// The certificate bytes travel as base64 in JSON. Consent feeds the clickwrap audit trail, and the
/// position fields follow ISignaturePositionRequest.
/// </summary>
public abstract class BaseStartSignatureRequest : ISignaturePositionRequest, IClickwrapConsentRequest
{
    /// <summary>
    /// Supplied by the client (ICP_Brasil).
    /// </summary>
    [Required]
    public byte[] Certificate { get; set; }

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
    /// Offset of user time zone in relation to UTC.
    /// </summary>
    public int? UserTimeZoneOffset { get; set; }

    /// <summary>
    /// Clickwrap consent data to be recorded in the signature audit trail.
    /// Configuration of the <see cref="ClickwrapConsentModel"/> is available in settings.
    /// </summary>
    public ClickwrapConsentModel Consent { get; set; }
}
