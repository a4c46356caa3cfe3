using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Abstractions;
using Melsano.Commons.BlobStorage;
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Site.Entities;

/// <summary>
/// A Certificate Revocation List (CRL) that a CA has created.
/// </summary>
public class Crl
{
    public int Id { get; set; }

    /// <summary>
    /// The ID of the CA of the current (local) installation that signed this CRL, or referenced it
    /// (the CA of the referenced CRL or a child of it).
    /// </summary>
    public Guid CAId { get; set; }
    /// <summary>
    /// The CA of the current (local) installation that signed this CRL, or referenced it
    /// (the CA of the referenced CRL or a child of it).
    /// </summary>
    public CA CA { get; set; } = null!;

    /// <summary>CRL serial number</summary>
    public int Number { get; set; }

    [NotMapped]
    public DateTimeOffset DateIssued { get; set; }
    /// <summary>
    /// Kept only for the database mapping; code should read and write DateIssued instead. Values
    /// are stored as UTC and reloaded with a zero offset.
    /// </summary>
    [Obsolete("Use DateIssued instead")]
    public DateTime DateIssuedUtc { get => DateIssued.UtcDateTime; set => DateIssued = new DateTimeOffset(value, TimeSpan.Zero); }
    [NotMapped]
    public DateTimeOffset DateExpires { get; set; }
    [Obsolete("Use DateExpires instead")]
    public DateTime DateExpiresUtc { get => DateExpires.UtcDateTime; set => DateExpires = new DateTimeOffset(value, TimeSpan.Zero); }

    /// <summary>Length, in bytes, of the CRL</summary>
    public int ContentLength { get; set; }
    /// <summary>Checksum of the CRL file (returned by <see cref="IBlobStorageProvider"/>)</summary>
    [Required]
    [MaxLength(40)]
    public string ContentChecksum { get; set; } = null!;

    /// <summary>
    /// Sets both <see cref="ContentLength"/> and <see cref="ContentChecksum"/> properties
    /// </summary>
    /// <param name="blobInfo">Length and Digest of the CRL file</param>
    public void SetContentInfo(BlobInfo blobInfo)
    {
        // The length is narrowed from the blob's value to the int column.
        ContentLength = (int)blobInfo.Length;
        ContentChecksum = blobInfo.Checksum;
    }

    /// <summary>Number of certificates that have been revoked by the CA that sighned this CRL</summary>
    public int RevokedCount { get; set; }
}
