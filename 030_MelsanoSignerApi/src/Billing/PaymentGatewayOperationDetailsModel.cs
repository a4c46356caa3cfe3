/*
 * Extends the base operation model with gateway-side keys and ids, an LrCode, the raw response
 * text and an optional invoice month and year.
 */
using System;

namespace Melsano.Signer.Api.Billing;

public class PaymentGatewayOperationDetailsModel : PaymentGatewayOperationModel
{
    public PaymentGatewayOperationDetailsModel()
    {
    }

    public string GatewayAccountKey { get; set; }
    public Guid? GatewayInvoiceId { get; set; }
    public string GatewayInvoiceKey { get; set; }
    public string LrCode { get; set; }
    public string RawResponse { get; set; }
    public int? InvoiceMonth { get; set; }
    public int? InvoiceYear { get; set; }
}
