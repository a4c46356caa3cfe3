using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.DataAnnotations;

namespace Melsano.Amplia.Site.Entities;

/// <summary>
/// Information (IDNs of a CPF) already protected by our Data Protection service (Grant.Id.Client.IGrantIdProtection)
/// </summary>
public class CachedIdn
{
    /// <summary>
    /// The key is assigned in code, never by the database, so it must be set before insert.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)] //We are using RTComb
    public Guid Id { get; set; }

    [NotMapped]
    public DateTimeOffset DateCreated { get; set; }
    /// <summary>
    /// Persisted column behind DateCreated. It is read back as UTC with a zero offset, so a
    /// Local-kind value handed to the setter throws unless the local offset is zero.
    /// </summary>
    public DateTime DateCreatedUtc { get => DateCreated.UtcDateTime; set => DateCreated = new DateTimeOffset(value, TimeSpan.Zero); }

    [Required]
    [MaxLength(11)]
    public string Cpf { get; set; } = null!;

    [Required]
    [MaxLength(256)]
    public string ProtectedIdn { get; set; } = null!;
}
