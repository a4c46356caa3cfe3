/*
 * Stores one identifier value of a given type for a user, with soft deletion. MarkDeleted stamps a
 * deletion time that IsDeleted reads back, and ToDto projects the value and the type for outside
 * use.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities;

#nullable disable
public class Identifier
{
    /// <summary>
    /// Marked obsolete so that constructing it directly outside EF Core produces a build warning.
    /// </summary>
    [Obsolete("For EF Core. Use UserRepository to create or add identifiers to users instead")]
    public Identifier() { }

    [Key]
    public Guid Id { get; set; }

    [Required, MaxLength(256)]
    public string Value { get; set; }

    [NotMapped]
    public IdentifierTypes Type { get; set; }

    [Required, MaxLength(10)]
    public string TypeCode {
        get => EnumEncoding.GetCode(Type);
        set => Type = EnumEncoding.GetValue<IdentifierTypes>(value);
    }

    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }

    public DateTime CreationDateUtc
    {
        get => CreationDate.UtcDateTime;
        set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset UpdateDate { get; set; }

    public DateTime UpdateDateUtc
    {
        get => UpdateDate.UtcDateTime;
        set => UpdateDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    [NotMapped]
    public DateTimeOffset? DeleteDate { get; set; }

    public DateTime? DeleteDateUtc
    {
        get => DeleteDate?.UtcDateTime;
        set => DeleteDate = value is null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
    }

    [NotMapped]
    public bool IsDeleted => DeleteDateUtc.HasValue;

    /// <summary>
    /// Both dates get the same instant, so a deleted identifier's update time equals its deletion
    /// time. Calling this again moves both dates forward.
    /// </summary>
    public void MarkDeleted()
    {
        DeleteDate = DateTimeOffset.UtcNow;
        UpdateDate = DeleteDate.Value;
    }

    public Guid UserId { get; set; }

    /// <summary>
    /// The setter is private, so callers assign the owner through UserId, while EF Core fills this
    /// navigation when loading.
    /// </summary>
    public User User { get; private set; }

    public IdentifierDto ToDto() => new(Value, Type, false);
}
#nullable restore
