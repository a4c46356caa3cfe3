/*
 * Invoice models for listings, details, summaries and admin requests. InvoiceModel's copy
 * constructor lets a details model be built from a plain invoice, after which the caller fills the
 * payment, receipt and permission fields. Amounts use decimal, which avoids binary floating-point
 * rounding on money.
 */
using System;
using System.Collections.Generic;

using Melsano.Signer.Api.Payments;
using Melsano.Signer.Api.Receipts;

namespace Melsano.Signer.Api.Invoices
{
    public class InvoiceDetailsModel : InvoiceModel
    {
        public InvoiceDetailsModel()
        {
        }

        /// <summary>
        /// Copies only the six base fields through the base constructor. Payments and Receipts stay
        /// null and the flags stay false until set, even when the argument is itself a details
        /// model.
        /// </summary>
        public InvoiceDetailsModel(InvoiceModel model) : base(model)
        { }

        public List<PaymentModel> Payments { get; set; }

        public DateTime? DueDate { get; set; }

        public bool CanPayInvoice { get; set; }

        public bool CanViewPaymentsInformation { get; set; }

        public List<ReceiptModel> Receipts { get; set; }

        public bool HasPendingPayment { get; set; }

        public AutoChargeModel? AutoCharge { get; set; }
    }

    public class InvoiceModel
    {
        public InvoiceModel()
        {
        }

        /// <summary>
        /// Copies Id, Month, Year, Status, Value and SelectedPaymentMethod field by field. A null
        /// argument throws NullReferenceException on the first read.
        /// </summary>
        public InvoiceModel(InvoiceModel model)
        {
            Id = model.Id;
            Month = model.Month;
            Year = model.Year;
            Status = model.Status;
            Value = model.Value;
            SelectedPaymentMethod = model.SelectedPaymentMethod;
        }

        public int Id { get; set; }

        /// <summary>
        /// Month and Year are plain ints, and no range is checked here.
        /// </summary>
        public int Month { get; set; }

        public int Year { get; set; }

        public InvoiceStatus Status { get; set; }

        public decimal Value { get; set; }

        public PaymentMethodTypes? SelectedPaymentMethod { get; set; }
    }

    public class InvoiceSummaryModel
    {
        public decimal Value { get; set; }

        public bool IsOpen { get; set; }

        public List<InvoiceTotalSummaryModel> InvoiceTotals { get; set; }
    }

    public class InvoiceTotalSummaryModel
    {
        /// <summary>
        /// Holds per-transaction-type counts without a price, while InvoiceTotalModel below adds
        /// the price and the value.
        /// </summary>
        public TransactionTypes TransactionType { get; set; }

        public int Total { get; set; }

        public int TotalInTrialPeriod { get; set; }
    }

    public class InvoiceTotalModel
    {
        public TransactionTypes TransactionType { get; set; }

        public Transactions.TransactionPriceModel Price { get; set; }

        public int Total { get; set; }

        public int TotalInTrialPeriod { get; set; }

        public decimal Value { get; set; }
    }

    public class InvoiceCompleteSummaryModel
    {
        public int Id { get; set; }

        public InvoiceStatus Status { get; set; }

        public bool HasPrepaidPlan { get; set; }

        public decimal Value { get; set; }

        public decimal LastAmountPaidForPlan { get; set; }

        public decimal Discount { get; set; }

        public decimal NextInvoiceAdditionalCharges { get; set; }

        /// <summary>
        /// Totals and Charges are not initialized and stay null unless set.
        /// </summary>
        public List<InvoiceTotalModel> Totals { get; set; }

        public List<ChargeModel> Charges { get; set; }
    }

    public class ChargeModel
    {
        public Guid Id { get; set; }

        public decimal Value { get; set; }

        public Guid? EntityId { get; set; }

        public string EntityName { get; set; }

        public string Description { get; set; }

        public ChargeTypes Type { get; set; }

        public DateTimeOffset Date { get; set; }
    }

    public class RetryGenerateGatewayInvoicesRequest
    {
        /// <summary>
        /// Invoice ids here are ints, matching InvoiceModel.Id.
        /// </summary>
        public List<int> Ids { get; set; }
    }

    public class UpdateInvoicePaymentStatusRequest
    {
        public bool IsPaid { get; set; }
    }
}
