/*
 * Invoice models. A summary holds period, processing state and total transactions; the full
 * invoice adds per-type transaction counts and a monthly user breakdown.
 */
using Melsano.TelreTo.Api;
using Melsano.TelreTo.Site.Classes;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;

namespace Melsano.TelreTo.Site.ClientAppApi.Invoices;

public class InvoiceModel : InvoiceSummary
{
    /// <summary>
    /// One count per transaction type, set alongside the inherited TotalTransactions.
    /// </summary>
    public List<TransactionCountModel> TransactionCounts { get; set; }

    public FaceTecLiveness3dMonthlyUsers FaceTecLiveness3dMonthlyUsers { get; set; }
}

public class TransactionCountModel
{
    public int Count { get; set; }

    public TransactionTypesV2 Type { get; set; }
}

/// <summary>
/// Splits monthly users into those with exactly one liveness check in the month and those with two
/// or more.
/// </summary>
public class FaceTecLiveness3dMonthlyUsers
{
    public int OneLiveness3dPerMonth { get; set; }
    public int TwoOrMoreLiveness3dPerMonth { get; set; }
}

public class InvoiceSummary
{
    public Guid Id { get; set; }
    public Guid? SubscriptionId { get; set; }
    public InvoiceProcessingStates ProcessingState { get; set; }
    public string Name { get; set; }
    public DateTimeOffset? StartDate { get; set; }
    public DateTimeOffset? EndDate { get; set; }
    public int TotalTransactions { get; set; }
}
