namespace Melsano.TelreTo.Site.Services.Invoicing;

/// <summary>
/// The result of processing an invoicing period
/// </summary>
public record SubscriptionInvoicingResult(bool Complete = false);
