using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Melsano.Signer.Api;
using Melsano.Spa.Engine;

namespace Melsano.Signer.Site.Entities;

/// <summary>
/// Creditcard
/// </summary>
public class Creditcard
{
    /// <summary>
    /// Should not show more than this digits from number.
    /// </summary>
    public const int DisplayNumberLength = 4;

    /// <summary>
    /// Identfier
    /// </summary>
    public Guid Id { get; set; }

    /// <summary>
    /// Holder Name
    /// </summary>
    [Required, MaxLength(100)]
    public string HolderName { get; set; } = default!;

    /// <summary>
    /// Credit card display number.
    /// Do contain a minimum of info to help identify the card.
    /// </summary>
    [Required, MaxLength(20)]
    public string DisplayNumber { get; set; } = default!;

    /// <summary>
    /// Brand
    /// </summary>
    [NotMapped]
    public CreditcardBrandTypes Brand { get; set; }

    /// <summary>
    /// Brand code
    /// </summary>   
    [Required, MaxLength(10)]
    public string BrandCode 
    { 
        // Only BrandCode is mapped, so the database holds the encoded code and never the enum
        // value itself.
        get => EnumEncoding.GetCode(Brand);
        // Reading a row sets Brand from the stored code through EnumEncoding, keeping Brand and
        // BrandCode always in step.
        set => Brand = EnumEncoding.GetValue<CreditcardBrandTypes>(value);
    }

    /// <summary>
    /// Expirycation Month
    /// </summary>
    [Range(1, 12)]
    public int Month { get; set; }

    /// <summary>
    /// Expiriation Year
    /// </summary>
    public int Year { get; set; }

    /// <summary>
    /// Description
    /// </summary>
    [MaxLength(100)]
    public string? Description { get; set; }

    /// <summary>
    /// Gateway key.
    /// Echoed from the gateway when creating a new credit card identifier.
    /// </summary>
    [Required, MaxLength(64)]
    public string GatewayKey { get; set; } = default!;

    /// <summary>
    /// Note: only applicable for signature services.
    /// Id of a block on session storage service that stores the billing
    /// identification included in requests to the gateway.
    /// </summary>
    [MaxLength(200)] 
    public string? BillingIdentificationJsonStorageId { get; set; } = default!;

    /// <summary>
    /// Gateway customer id.
    /// </summary>
    public Guid GatewayCustomerId { get; set; }
    /// <summary>
    /// Navigation for GatewayCustomerId; it stays null unless the query loads it.
    /// </summary>
    public GatewayCustomer? GatewayCustomer { get; set; }
}
