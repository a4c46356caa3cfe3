using System;

namespace Melsano.TelreTo.Site.Services.Invoicing;

/// <summary>
/// A period used to create an invoice.
/// </summary>
public record InvoicePeriod(DateTimeOffset StartDate, DateTimeOffset EndDate);
