using System.ComponentModel.DataAnnotations;

namespace Melsano.Amplia.Site.Entities;

/// <summary>
/// The subject name of an element of the certificate chain of a CA.
/// </summary>
public class CertificateChainItem
{
    /// <summary>
    /// Must match the MaxLength on SubjectName below. Callers truncating to this constant rely on
    /// that.
    /// </summary>
    public const int SubjectNameMaxLength = 200;

    [Key]
    public Guid Id { get; set; }

    public CA CA { get; set; } = null!;
    public Guid CAId { get; set; }

    [Required]
    [MaxLength(200)]
    public string SubjectName { get; set; } = null!;
}
