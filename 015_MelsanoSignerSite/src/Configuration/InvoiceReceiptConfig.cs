/*
 * Holds the settings for issuing receipts for invoices: the gateway, the receipt type and the
 * service codes.
 */
using Melsano.Signer.Api;

namespace Melsano.Signer.Site.Configuration;

public class InvoiceReceiptConfig
{
    public bool Enabled { get; set; }
    public ReceiptGatewayTypes Gateway { get; set; }
    public ReceiptTypes ReceiptType { get; set; }
    public string CityServiceCode { get; set; }
    public string CnaeCode { get; set; }
    public string ReceiptDescription { get; set; }

}
