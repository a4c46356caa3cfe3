using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities;
/// <summary>
/// DatavalidIdentifier
/// </summary>
public class DatavalidIdentifier
{
    /// <summary>
    /// Id
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Identifier
    /// </summary>
    [Required, MaxLength(11)]
    public string Identifier { get; set; } = default!;

    /// <summary>
    /// Status
    /// </summary>
    [NotMapped]
    public DatavalidIdentifierStatus Status { get; set; }

    /// <summary>
    /// Status code
    /// </summary>
    [Required, MaxLength(10)]
    public string StatusCode
    {
        // The status is stored only as this encoded code, which must fit the ten-character column
        // limit.
        get => EnumEncoding.GetCode(Status);
        // Loading a row rebuilds Status from the stored code, so Status is never mapped on its
        // own.
        set => Status = EnumEncoding.GetValue<DatavalidIdentifierStatus>(value);
    }

    /// <summary>
    /// Last Query Date.
    /// </summary>
    [NotMapped]
    public DateTimeOffset LastQueryDate { get; set; }

    /// <summary>
    /// Last Query Date.
    /// Data base column
    /// </summary>
    public DateTime LastQueryDateUtc { get => LastQueryDate.UtcDateTime; set => LastQueryDate = new(value, TimeSpan.Zero); }
}
