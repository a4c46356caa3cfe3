using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Starts a standalone file signature with a client certificate. No title, folder or organization
/// can be set.
/// </summary>
public class StartFileSignatureRequest
{
    /// <summary>
    /// File to be signed by the HUB.
    /// </summary>
    [Required]
    public SignatureFileModel File { get; set; }

    /// <summary>
    /// Certificate file in DER binary.
    /// </summary>
    [Required]
    public byte[] Certificate { get; set; }

    /// <summary>
    /// Offset of user time zone in relation to UTC.
    /// </summary>
    public int? UserTimeZoneOffset { get; set; }
}
