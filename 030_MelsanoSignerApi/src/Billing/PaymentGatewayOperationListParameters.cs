/*
 * Search filters for listing gateway operations, added on top of the inherited pagination
 * parameters; every filter is nullable, so a caller can leave any of them out.
 */
using System;
using Melsano.Spa.Api;

namespace Melsano.Signer.Api.Billing;

public class PaymentGatewayOperationListParameters : PaginatedSearchParams
{
    public PaymentGatewayOperationStatus? Status { get; set; }
    public PaymentGatewayOperationTypes? Type { get; set; }
    public PaymentGatewayTypes? Gateway { get; set; }
    public Guid? SubscriptionId { get; set; }
    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }
}
