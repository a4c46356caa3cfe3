/*
 * Extends the shared subscription model with uid type, identifier, compliance, theme and stamp
 * settings, where the reference fields may be null.
 */
using Melsano.Spa.Api.Subscriptions;

namespace Melsano.Scanner.Api.Subscriptions;

public class SubscriptionModel : EngineSubscriptionModel
{
    public UidTypes UidType {get;set;}
    public string? Identifier  {get;set;}
    public BRLegalComplianceCheckOptions ComplianceOption {get;set;}
    public string? Theme {get;set;}
    public ValidationStampConfig? ValidationStampConfig {get;set;}
}
