/*
 * Stores a billing plan's flags, pricing and display order.
 */
namespace Melsano.Signer.Site.Entities;

using Melsano.Signer.Api;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using static Spa.Engine.EnumEncoding;

/// <summary>
/// Billing plan a subscription is on (or will move to), with its price table and block mode.
/// </summary>
public class BillingPlan
{
    public Guid Id { get; set; }

    [MaxLength(200)]
    public string Name { get; set; }

    public string Description { get; set; }

    public bool IsAvailable { get; set; }

    public bool IsPrepaid { get; set; }

    public bool IsDefaultPlan { get; set; }

    public bool IsDeleted { get; set; }

    public decimal? Price { get; set; }

    public decimal? BillingLimit { get; set; }

    public int DisplayOrder { get; set; }

    /// <summary>
    /// Not stored itself. EF Core reads and writes BlockModeCode: its getter encodes BlockMode and
    /// its setter decodes the stored code back into it, so the column holds a code of at most 8
    /// characters.
    /// </summary>
    [NotMapped]
    public BillingBlockModes BlockMode { get; set; }

    [MaxLength(8)]
    public string BlockModeCode
    {
        get { return GetCode(BlockMode); }
        set { BlockMode = GetValue<BillingBlockModes>(value); }
    }

    /// <summary>
    /// This and the next property hold storage ids of JSON documents kept outside the row, not the
    /// emails or the price table themselves.
    /// </summary>
    [MaxLength(200)]
    public string NotifiedEmailsJsonStorageId { get; set; }

    [MaxLength(200)]
    public string BillingPriceTableJsonStorageId { get; set; }

    public DateTimeOffset CreationDate { get; set; }

    public DateTimeOffset UpdateDate { get; set; }
}
