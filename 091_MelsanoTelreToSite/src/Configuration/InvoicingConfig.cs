using System;

namespace Melsano.TelreTo.Site.Configuration;

/// <summary>
/// Which date of an invoice period names the invoice.
/// </summary>
public enum NamingReference
{
	StartDate,
	EndDate,
}

/// <summary>
/// The "Invoicing" section: monthly invoices closed on a day of the month at an offset, filled by
/// background processing tasks.
/// </summary>
public class InvoicingConfig
{
	public bool Enabled { get; set; }
	public int ProcessingTasks { get; set; } = 1;
	public TimeSpan ProcessingInterval { get; set; } = TimeSpan.FromHours(1);
	public TimeSpan ProcessingLockTimeout { get; set; } = TimeSpan.FromMinutes(30);
	public TimeSpan ProcessingCycleTimeout { get; set; } = TimeSpan.FromMinutes(5);
	public int MaxProcessingCyclesPerSubscription { get; set; } = 10;
	public TimeSpan ProcessingStandbyBaseInterval { get; set; } = TimeSpan.FromMinutes(1);
	public TimeSpan ProcessingStandbyRandomInterval { get; set; } = TimeSpan.FromMinutes(1);
	public TimeSpan GracePeriod { get; set; }
	public int TransactionBatchSize { get; set; } = 1000;
	public int ClosingDayOfMonth { get; set; } = 1;
	public TimeSpan ClosingOffset { get; set; }
	public NamingReference NamingReference { get; set; }
	public DateTimeOffset? InvoicingStartYearAndMonthReference { get; set; }
	public bool FaceTecLiveness3dMonthlyUsersInvoicingEnabled { get; set; }
	public bool GroupUnsuccessfullMatch3d3dAttemptsOnSameFaceTecLiveness3dMonthlyUser { get; set; }
	public bool GroupAnonymousFaceTecLiveness3dMonthlyUsersByInstallationId { get; set; }
}
