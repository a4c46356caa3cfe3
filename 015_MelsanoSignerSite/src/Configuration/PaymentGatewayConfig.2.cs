/*
 * Holds payment gateway settings: an on switch, the gateway type, a minimum invoice value, several
 * due-day counts and an invoice product name.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration;

public class PaymentGatewayConfig
{
    public bool Enabled { get; set; }
    public PaymentGatewayTypes Gateway { get; set; }
    public decimal MinInvoiceValue { get; set; } = 1;
    public int DueDays { get; set; } = 10;
    public int InvoiceDueDays { get; set; } = 1;
    public int BillingPlanDueDays { get; set; } = 2;
    public string InvoiceProductName { get; set; }
}
