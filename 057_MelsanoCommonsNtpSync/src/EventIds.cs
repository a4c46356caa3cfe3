using Microsoft.Extensions.Logging;

namespace Melsano.Commons.NtpSync;

internal static class EventIds
{
	/// <summary>
	/// Every event ID is this base plus a small number, keeping this component's log events in one
	/// block.
	/// </summary>
	private const int BaseEventId = 39700;

	public static readonly EventId NtpServerSyncStarted = new(39701, nameof(NtpServerSyncStarted));
	public static readonly EventId NtpServerSyncError = new(39702, nameof(NtpServerSyncError));
	public static readonly EventId NtpServerSyncStopped = new(39703, nameof(NtpServerSyncStopped));
	public static readonly EventId NtpServerSyncFailed = new(39704, nameof(NtpServerSyncFailed));
	public static readonly EventId NtpServerSynchronized = new(39705, nameof(NtpServerSynchronized));
	public static readonly EventId NtpServerOutOfSync = new(39706, nameof(NtpServerOutOfSync));
	public static readonly EventId NtpServerRestored = new(39707, nameof(NtpServerRestored));
	public static readonly EventId UsingServerNotInSync = new(39708, nameof(UsingServerNotInSync));
	public static readonly EventId FallingBackToSystemClock = new(39709, nameof(FallingBackToSystemClock));
}
