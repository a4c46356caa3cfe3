/*
 * Subscription input with required Name and UidType, capping Identifier at 50 characters and Theme
 * at 3.
 */
using System.ComponentModel.DataAnnotations;

namespace Melsano.Scanner.Api.Subscriptions;

public class SubscriptionData
{
    [Required]
    public string Name {get;set;} = null!;
    public string? Alias {get;set;}
    [Required]
    public UidTypes UidType {get;set;}
    /// <summary>
    /// When unset, this holds 0, which names no option.
    /// </summary>
    public BRLegalComplianceCheckOptions ComplianceOption {get;set;}
    [MaxLength(50)]
    public string? Identifier {get;set;}
    [MaxLength(3)]
    public string? Theme {get;set;}
    public ValidationStampConfig? ValidationStampConfig {get;set;}
}
