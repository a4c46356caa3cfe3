/*
 * Database entity for a suspect with a client-assigned Guid key, a creation timestamp, a top flag,
 * a set of optional physical descriptors and a reference to face-biometrics content. Each
 * descriptor is held twice: a nullable enum property marked NotMapped for use in code, and a short
 * string code property that is the persisted column. The code property converts to and from the
 * enum on every get and set, so the two can never disagree. The creation time follows the same
 * pattern, persisting a UTC DateTime behind a NotMapped DateTimeOffset.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Entities;

public class Suspect : IEntity
{
    public EntityTypes EntityType => EntityTypes.Suspect;
    public SubscriptionSpecifier SubscriptionSpecifier => SubscriptionSpecifier.Root;
    /// <summary>
    /// DatabaseGeneratedOption.None means the database will not produce the key, so Id must be
    /// assigned before the entity is saved.
    /// </summary>
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Guid Id { get; set; }

    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }
    /// <summary>
    /// Persisted form of CreationDate: reading converts to UTC, and setting takes the value as UTC
    /// with zero offset, so the original offset is lost. For example, 10:00 at -03:00 is stored as
    /// 13:00 and comes back as 13:00 +00:00.
    /// </summary>
    public DateTime CreationDateUtc
    {
        get => CreationDate.UtcDateTime;
        set => CreationDate = new DateTimeOffset(value, TimeSpan.Zero);
    }

    public bool IsTop { get; set; }
        


    /// <summary>
    /// A cor da pele mapeada.
    /// O campo real na base de dados é SkinColorCode, enquanto SkinColor é apenas encapsulamento
    /// </summary>
    [NotMapped]
    public SuspectSkinColors? SkinColor { get; set; }

    /// <summary>
    /// A cor da pele mapeada na base de dados.
    /// </summary>
    [MaxLength(3)]
    public string? SkinColorCode
    {
        // The getter yields null when the enum is unset and its code otherwise, so a null
        // SkinColor is stored as a null column.
        get => SkinColor == null ? null : SkinColor.Value.GetCode();
        // Null and empty strings both map back to a null enum, so an empty code never reaches
        // EnumEncoding.GetValue; any other string is converted by that call.
        set => SkinColor = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<SuspectSkinColors>(value);
    }


    /// <summary>
    /// O gênero mapeado.
    /// O campo real na base de dados é GenderCode, enquanto Gender é apenas encapsulamento
    /// </summary>
    [NotMapped]
    public SuspectGenders? Gender { get; set; }

    /// <summary>
    /// O gênero mapeado na base de dados.
    /// </summary>
    [MaxLength(1)]
    public string? GenderCode
    {
        // Same null-in, null-out mapping as SkinColorCode. MaxLength(1) limits the column to one
        // character, so every gender code must fit in it.
        get => Gender == null ? null : Gender.Value.GetCode();
        set => Gender = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<SuspectGenders>(value);
    }


    /// <summary>
    /// A faixa de idade para o suspeito
    /// O campo real na base de dados é ApparentAgeRangeCode, enquanto ApparentAgeRange é apenas encapsulamento
    /// </summary>
    [NotMapped]
    public SuspectApparentAgeRanges? ApparentAgeRange { get; set; }

    /// <summary>
    /// A faixa de idade para o suspeito mapeada na base de dados.
    /// </summary>
    [MaxLength(5)]
    public string? ApparentAgeRangeCode
    {
        // MaxLength(5) makes this the widest descriptor column, allowing longer codes for age
        // ranges than the three-character limit the others use.
        get => ApparentAgeRange == null ? null : ApparentAgeRange.Value.GetCode();
        set => ApparentAgeRange = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<SuspectApparentAgeRanges>(value);
    }


    /// <summary>
    /// O tipo de cabelo.
    /// O campo real na base de dados é HairTypeCode, enquanto HairType é apenas encapsulamento
    /// </summary>
    [NotMapped]
    public SuspectHairTypes? HairType { get; set; }

    /// <summary>
    /// O tipo de cabelo mapeado na base de dados.
    /// </summary>
    [MaxLength(3)]
    public string? HairTypeCode
    {
        get => HairType == null ? null : HairType.Value.GetCode();
        set => HairType = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<SuspectHairTypes>(value);
    }


    /// <summary>
    /// A cor dos olhos.
    /// O campo real na base de dados é EyeColorCode, enquanto EyeColor é apenas encapsulamento
    /// </summary>
    [NotMapped]
    public SuspectEyeColors? EyeColor { get; set; }

    /// <summary>
    /// A cor dos olhos mapeada na base de dados.
    /// </summary>
    [MaxLength(3)]
    public string? EyeColorCode
    {
        get => EyeColor == null ? null : EyeColor.Value.GetCode();
        set => EyeColor = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<SuspectEyeColors>(value);
    }


    /// <summary>
    /// A cor dos cabelos.
    /// O campo real na base de dados é HairColorCode, enquanto HairColor é apenas encapsulamento
    /// </summary>
    [NotMapped]
    public SuspectHairColors? HairColor { get; set; }

    /// <summary>
    /// A cor de cabelos mapeada na base de dados.
    /// </summary>
    [MaxLength(3)]
    public string? HairColorCode
    {
        get => HairColor == null ? null : HairColor.Value.GetCode();
        set => HairColor = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<SuspectHairColors>(value);
    }


    /// <summary>
    /// O tipo de deficiência, se houver.
    /// O campo real na base de dados é DisabilityTypeCode, enquanto DisabilityType é apenas encapsulamento
    /// </summary>
    [NotMapped]
    public SuspectDisabilityTypes? DisabilityType { get; set; }

    /// <summary>
    /// O tipo de deficiência, se houver, que é mapeado na base de dados.
    /// </summary>
    [MaxLength(3)]
    public string? DisabilityTypeCode
    {
        get => DisabilityType == null ? null : DisabilityType.Value.GetCode();
        set => DisabilityType = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<SuspectDisabilityTypes>(value);
    }


    /// <summary>
    /// O sinal corporal, se identificado.
    /// O campo real na base de dados é BodySignalCode, enquanto BodySignal é apenas encapsulamento
    /// </summary>
    [NotMapped]
    public SuspectBodySignals? BodySignal { get; set; }

    /// <summary>
    /// O sinal corporal, se identificado, que é mapeado na base de dados.
    /// </summary>
    [MaxLength(3)]
    public string? BodySignalCode
    {
        get => BodySignal == null ? null : BodySignal.Value.GetCode();
        set => BodySignal = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<SuspectBodySignals>(value);
    }



    /// <summary>
    /// Non-nullable, so this column always holds a value for every suspect row.
    /// </summary>
    public Guid FaceBiometricsBlobId { get; set; }

    /// <summary>
    /// Required and capped at 255 characters, so every suspect must have a MIME type recorded
    /// alongside the biometrics blob id.
    /// </summary>
    [Required]
    [MaxLength(255)]
    public string FaceBiometricsMimeType { get; set; }
}
