namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Links a stored certificate to a user, with the signature image used with it.
/// </summary>
public class CertificateUser
{
    public Guid Id { get; set; }

    public Guid CertificateId { get; set; }
    public Certificate Certificate { get; set; }

    public Guid UserId { get; set; }
    public User User { get; set; }

    public Guid? SignatureImageId { get; set; }
    public SignatureImage SignatureImage { get; set; }
}
