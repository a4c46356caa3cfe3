/*
 * Abstract base for the steps of a document's signing flow, mapped to the FlowActions table. Each
 * action belongs to one document and has a step number and a status, and it exposes its
 * participants through GetUsers, which every subclass must define. Enums are persisted as short
 * string codes through EnumEncoding, and dates as UTC DateTime columns. The per-user identifier
 * methods default to action-wide answers that subclasses may override.
 */
using Melsano.Signer.Api;
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Melsano.Signer.Site.Entities;

[Table("FlowActions")]
#nullable disable
public abstract class FlowAction
{
    /// <summary>
    /// Subclasses decide who takes part in the action; the base class holds no participant list of
    /// its own.
    /// </summary>
    public abstract List<User> GetUsers();

    public Guid Id { get; set; }

    public int Step { get; set; }

    [NotMapped]
    public ActionStatus Status { get; set; }

    [Required, MaxLength(3)]
    public string StatusCode
    {
        get => EnumEncoding.GetCode(Status);
        set => Status = EnumEncoding.GetValue<ActionStatus>(value);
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
    public DateTimeOffset? PendingDate { get; set; }

    public DateTime? PendingDateUtc
    {
        get => PendingDate?.UtcDateTime;
        set => PendingDate = value is null ? null : new DateTimeOffset(value.Value, TimeSpan.Zero);
    }

    [MaxLength(200)]
    public string Title { get; set; }

    public Guid DocumentId { get; set; }

    public Document Document { get; set; }

    public List<DocumentMark> DocumentMarks { get; set; }

    [MaxLength(500)]
    public string RefusalReason { get; set; }

    public bool TemplateStartingAction { get; set; }

    public bool? DisableRefusal { get; set; }

    [NotMapped]
    public SignatureInitialsModes SignatureInitialsMode { get; set; }

    [Required, MaxLength(3)]
    public string SignatureInitialsModeCode
    {
        get => EnumEncoding.GetCode(SignatureInitialsMode);
        set => SignatureInitialsMode = EnumEncoding.GetValue<SignatureInitialsModes>(value);
    }

    [NotMapped]
    public NotificationLanguage? NotificationLanguage { get; set; }

    [MaxLength(3)]
    public string NotificationLanguageCode
    {
        // A null language is stored as a null code. On reading back, both a null and an empty code
        // give no language, so an empty string never reaches EnumEncoding.
        get => NotificationLanguage is { } language ? EnumEncoding.GetCode(language) : null;
        set => NotificationLanguage = string.IsNullOrEmpty(value) ? null : EnumEncoding.GetValue<NotificationLanguage>(value);
    }

    [NotMapped]
    public IdentifierTypes? IdentifierType { get; set; }

    [MaxLength(3)]
    public string IdentifierTypeCode
    {
        get => IdentifierType is { } identifierType ? EnumEncoding.GetCode(identifierType) : null;
        // Here only null means no identifier type; an empty code is passed on to EnumEncoding.
        set => IdentifierType = value is null ? null : EnumEncoding.GetValue<IdentifierTypes>(value);
    }

    /// <summary>
    /// The default ignores the user and returns the action-wide identifier type, which may be null.
    /// </summary>
    public virtual IdentifierTypes? GetIdentifierTypeForUser(User user) => IdentifierType;

    /// <summary>
    /// Whether the user takes part in this action without an identifier having been informed for
    /// them; actions that hold no such flag answer false.
    /// </summary>
    public virtual bool IsIdentifierNotInformedForUser(User user) => false;
}
#nullable restore
