using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Where a stored certificate came from.
/// </summary>
public enum CertificateSources
{
    LegalAmplia = 1,
    /// <summary>
    /// Issued by the site's local CA for a key in its HSM.
    /// </summary>
    LocalCA = 2,
}

/// <summary>
/// A signing certificate known to the instance (for example one whose key is in an HSM), found by
/// its SHA-256 thumbprint.
/// </summary>
public class Certificate
{
    public Guid Id { get; set; }

    [MaxLength(250)]
    public string HolderName { get; set; }

    [MaxLength(50)]
    public string HolderIdentifier { get; set; }

    public IdentifierTypes? IdentifierType { get; set; }

    [MaxLength(50)]
    public string CompanyIdentifier { get; set; }

    [MaxLength(250)]
    public string CompanyName { get; set; }

    [MaxLength(250)]
    public string CertificateAuthority { get; set; }

    [MaxLength(44)]
    public string Thumbprint { get; set; }

    [MaxLength(100)]
    public string SerialNumber { get; set; }

    public DateTimeOffset ValidityStartDate { get; set; }

    public DateTimeOffset ValidityEndDate { get; set; }

    public string HsmKeyId { get; set; }

    public string HsmUserId { get; set; }

    public string StorageId { get; set; }

    public CertificateSources Source { get; set; }

    public byte[] Content { get; set; }

    public int TotalUses { get; set; }

    public DateTimeOffset? LastUsedDate { get; set; }
}
