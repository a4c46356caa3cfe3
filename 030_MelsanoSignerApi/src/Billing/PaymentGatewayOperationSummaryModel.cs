/*
 * Counts of gateway operations over three time windows, with each window holding a total, a
 * success count and a failure count, plus the dates of the latest success and latest failure.
 */
using System;

namespace Melsano.Signer.Api.Billing;

public class PaymentGatewayOperationSummaryWindowModel
{
    public PaymentGatewayOperationSummaryWindowModel()
    {
    }

    /// <summary>
    /// Nothing in this class ties Total to Succeeded plus Failed; it only carries the three
    /// numbers.
    /// </summary>
    public int Total { get; set; }
    public int Succeeded { get; set; }
    public int Failed { get; set; }
}

public class PaymentGatewayOperationSummaryModel
{
    public PaymentGatewayOperationSummaryModel()
    {
    }

    public PaymentGatewayOperationSummaryWindowModel Last24Hours { get; set; }
    public PaymentGatewayOperationSummaryWindowModel Last7Days { get; set; }
    public PaymentGatewayOperationSummaryWindowModel Last30Days { get; set; }
    /// <summary>
    /// Both dates are nullable, so either one can be absent.
    /// </summary>
    public DateTimeOffset? LastSucceededDate { get; set; }
    public DateTimeOffset? LastFailedDate { get; set; }
}
