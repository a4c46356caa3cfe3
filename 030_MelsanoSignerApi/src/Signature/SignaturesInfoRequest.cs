using Melsano.Signer.Api.Attributes;
using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Asks for the signatures found in a stored PDF. SignatureType takes the enum's zero value when
/// omitted, and a null SecurityContextId names no security context.
/// </summary>
public class SignaturesInfoRequest
{
    /// <summary>
    /// Id of the pdf.
    /// </summary>
    [Required]
    public Guid FileId { get; set; }

    /// <summary>
    /// MimeType of the file. For this moment, only accepts application/pdf
    /// </summary>
    [Required]
    public string MimeType { get; set; }

    /// <summary>
    ///  Timezone offset
    /// </summary>
    [SwaggerExclude]
    public int? Offset { get; set; }

    /// <summary>
    /// Type of Signature to be done in the file
    /// </summary>
    public SignatureTypes SignatureType { get; set; }

    /// <summary>
    /// Optional id of trusted security context to validate file signatures.
    /// </summary>
    public Guid? SecurityContextId { get; set; }
}
