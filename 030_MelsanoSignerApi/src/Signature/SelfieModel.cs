using System;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Selfie evidence. ContentB64 and MimeType describe the image inline, and ValidationResponse holds
/// the Datavalid check of it.
/// </summary>
public class SelfieModel
{
    /// <summary>
    /// Id of the selfie picture
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Content of the selfie image in base64
    /// </summary>
    public string ContentB64 { get; set; }

    /// <summary>
    /// MimeType of the selfie image
    /// </summary>
    public string MimeType { get; set; }

    /// <summary>
    /// Information from datavalid validation
    /// </summary>
    public DatavalidSelfieValidationResponse ValidationResponse { get; set; }
    public byte[] FaceImageData { get; set; }
    public string FaceImageContentType { get; set; }
    public string DatavalidReferenceId { get; set; }
}
