/*
 * Extends the receipt summary with cancel and fetch dates, gross value and discounts as decimals,
 * a gateway key, a flow message and the emails notified. It also names the taker as an
 * NfsePartyModel, a party whose address is one free-text string rather than a structured address.
 */
using System;
using System.Collections.Generic;
using Melsano.Signer.Api.Attachments;
using Melsano.Signer.Api.Billing;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Organizations;
using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.Transactions;
using Melsano.Signer.Api.Users;

namespace Melsano.Signer.Api.Receipts;

public class ReceiptDetailsModel : ReceiptSummaryModel
{
    public DateTimeOffset? CancelDate { get; set; }
    /// <summary>
    /// Gross value and discounts are stored separately; no net amount is derived from them here.
    /// </summary>
    public decimal Discounts { get; set; }
    public DateTimeOffset? FetchDate { get; set; }
    public string FlowMessage { get; set; }
    public string GatewayReceiptKey { get; set; }
    public decimal GrossValue { get; set; }
    public List<string> NotifiedEmails { get; set; }
    public NfsePartyModel Taker { get; set; }
}

public class NfsePartyModel
{
    public BillingInformationTypes Type { get; set; }
    public string Name { get; set; }
    public string Identifier { get; set; }
    public string MunicipalRegistration { get; set; }
    /// <summary>
    /// A single string, unlike the structured BillingAddressModel used for company billing.
    /// </summary>
    public string Address { get; set; }
}
