/*
 * Holds invoice receipt settings: an on switch, the gateway and receipt type, the city service and
 * CNAE codes, and a description.
 */
using System.Diagnostics.CodeAnalysis;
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
