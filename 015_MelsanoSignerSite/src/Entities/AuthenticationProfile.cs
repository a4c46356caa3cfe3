using System.ComponentModel.DataAnnotations;
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Professional profile a user authenticates copies of documents with (council registration or
/// profession, company, company logo); it fills the authentication stamp.
/// </summary>
public class AuthenticationProfile
{
    public Guid Id { get; set; }

    public Guid UserId { get; set; }

    public User User { get; set; }

    public AuthenticatorType Type { get; set; }

    /// <summary>
    /// Registration number at the council.
    /// </summary>
    [MaxLength(100)]
    public string Document { get; set; }

    public DateTime? DocumentEmissionDate { get; set; }

    [MaxLength(2)]
    public string Uf { get; set; }

    [MaxLength(200)]
    public string CompanyName { get; set; }

    [MaxLength(50)]
    public string CompanyIdentifier { get; set; }

    /// <summary>
    /// Company logo in the AuthenticatorCompanyImage folder.
    /// </summary>
    [MaxLength(100)]
    public string ImageStorageId { get; set; }

    [MaxLength(100)]
    public string MimeType { get; set; }
}
