using System;
using System.ComponentModel.DataAnnotations;

namespace Melsano.Signer.Api.Signature;

/// <summary>
/// Fields shared by the requests that start a fast signature. It repeats the organization, folder
/// and title options of BaseRemoteFastSignatureRequest without inheriting them, and it has no
/// notification e-mail lists.
/// </summary>
public class BaseStartFastSignatureRequest
{
    /// <summary>
    /// File to be signed by the HUB.
    /// </summary>
    [Required]
    public SignatureFileModel File { get; set; }

    /// <summary>
    /// Specify if this fast signature is for authentication.
    /// </summary>
    public bool IsAuthentication { get; set; }

    /// <summary>
    /// Offset of user time zone in relation to UTC.
    /// </summary>
    public int? UserTimeZoneOffset { get; set; }

    /// <summary>
    /// Optional attempt title.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    /// Optional organization id to save the attempt, if empty, will be saved to personal cabinet.
    /// </summary>
    public Guid? OrganizationId { get; set; }

    /// <summary>
    /// Optionally save attempt to an existing folder
    /// </summary>
    public Guid? FolderId { get; set; }

    /// <summary>
    /// Optionally create a new folder to save attempt
    /// </summary>
    public string NewFolderName { get; set; }
}
