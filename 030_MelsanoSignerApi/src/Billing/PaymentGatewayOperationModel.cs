/*
 * Base shape of one payment gateway operation: when it ran, on which gateway, its type and status,
 * an optional value and subscription, and error fields; the details model extends it.
 */
using System;

namespace Melsano.Signer.Api.Billing;

public class PaymentGatewayOperationModel
{
    public PaymentGatewayOperationModel()
    {
    }

    public Guid Id { get; set; }
    public DateTimeOffset Date { get; set; }
    public PaymentGatewayTypes Gateway { get; set; }
    public PaymentGatewayOperationTypes Type { get; set; }
    public PaymentGatewayOperationStatus Status { get; set; }
    public decimal? Value { get; set; }
    public Guid? SubscriptionId { get; set; }
    public string OrganizationName { get; set; }
    /// <summary>
    /// An integer id, separate from the Guid GatewayInvoiceId and string GatewayInvoiceKey in the
    /// details model.
    /// </summary>
    public int? InvoiceId { get; set; }
    public string ErrorCode { get; set; }
    public string ErrorMessage { get; set; }
    public string Details { get; set; }
}
