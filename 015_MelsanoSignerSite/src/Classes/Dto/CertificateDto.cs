using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Classes.Dto;

/// <summary>
/// A certificate row as the certificate list queries select it.
/// </summary>
public class CertificateDto
{
    public Guid Id { get; set; }
    public int TotalUses { get; set; }
    public string CertificateAuthority { get; set; }
    public string HolderIdentifier { get; set; }
    public string HolderName { get; set; }
    public IdentifierTypes? IdentifierType { get; set; }
    public DateTimeOffset? LastUsedDate { get; set; }
    public DateTimeOffset ValidityStartDate { get; set; }
    public DateTimeOffset ValidityEndDate { get; set; }
}
