/*
 * Summary of one receipt: status, optional pending action, type, whether PDF and XML exist,
 * creation and optional issue dates, the invoice's id, month, year and value, and the
 * subscription, with personal-account and deleted flags.
 */
using System;

namespace Melsano.Signer.Api.Receipts
{
	public class ReceiptSummaryModel
	{
		public Guid Id { get; set; }
		public ReceiptStatus Status { get; set; }
		public ReceiptPendingActionTypes? PendingAction { get; set; }
		public ReceiptTypes Type { get; set; }
		public bool HasPdf { get; set; }
		public bool HasXml { get; set; }
		public DateTimeOffset CreationDate { get; set; }
		public DateTimeOffset? IssueDate { get; set; }
		public int InvoiceId { get; set; }
		public int InvoiceMonth { get; set; }
		public int InvoiceYear { get; set; }
		public decimal InvoiceValue { get; set; }
		public string SubscriptionName { get; set; }
		public bool IsPersonalAccount { get; set; }
		public Guid SubscriptionId { get; set; }
		public bool IsSubscriptionDeleted { get; set; }
	}
}
