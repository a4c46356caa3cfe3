/*
 * Stores a contact saved under a subscription: name, e-mail, optional identifier and phone, with
 * stored Utc and Code columns behind typed date and identifier properties.
 */
namespace Melsano.Signer.Site.Entities;

using Melsano.Signer.Api;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Spa.Engine;
using static Spa.Engine.EnumEncoding;

public class SubscriptionContact
{
    public Guid Id { get; set; }

    [Required, MaxLength(200)]
    public string Name { get; set; }

    [Required, MaxLength(200)]
    public string EmailAddress { get; set; }

    [MaxLength(256)]
    public string Identifier { get; set; }

    [NotMapped]
    public IdentifierTypes? IdentifierType { get; set; }

    /// <summary>
    /// Only null clears the identifier type; any other value goes to GetValue.
    /// </summary>
    [MaxLength(3)]
    public string IdentifierTypeCode
    {
        get { return IdentifierType is null ? null : GetCode(IdentifierType.Value); }
        set { IdentifierType = value is null ? null : GetValue<IdentifierTypes>(value); }
    }

    [MaxLength(500)]
    public string Description { get; set; }

    /// <summary>
    /// Unlike Subscription.NormalizedName, this is not derived from Description here and is set
    /// independently.
    /// </summary>
    [MaxLength(500)]
    public string DescriptionNormalized { get; set; }

    [MaxLength(25)]
    public string Phone { get; set; }

    [NotMapped]
    public DateTimeOffset CreationDate { get; set; }

    public DateTime CreationDateUtc
    {
        get { return CreationDate.UtcDateTime; }
        set { CreationDate = new DateTimeOffset(value, TimeSpan.Zero); }
    }

    [NotMapped]
    public DateTimeOffset UpdateDate { get; set; }

    public DateTime UpdateDateUtc
    {
        get { return UpdateDate.UtcDateTime; }
        set { UpdateDate = new DateTimeOffset(value, TimeSpan.Zero); }
    }

    /// <summary>
    /// A plain flag; this class does no filtering on it.
    /// </summary>
    public bool IsDeleted { get; set; }

    public Guid SubscriptionId { get; set; }

    public Subscription Subscription { get; set; }

    /// <summary>
    /// Built anew on each read from SubscriptionId, so it follows later changes to that Id.
    /// </summary>
    [NotMapped]
    public SubscriptionSpecifier SubscriptionSpecifier => new(SubscriptionId);
}
