using System;

namespace Melsano.TelreTo.Site.Classes.Invoicing;

/// <summary>
/// The fields of a transaction that invoicing reads; Date is the stored UTC date as an offset.
/// </summary>
public class InvoiceTransactionDto
{
    public Guid Id { get; set; }
    public Guid SubscriptionId { get; set; }
    public DateTime DateUtc { get; set; }
    public DateTimeOffset Date => new DateTimeOffset(DateTime.SpecifyKind(DateUtc, DateTimeKind.Utc));
    public string TypeCode { get; set; }
    public Guid? InvoiceId { get; set; }
}
