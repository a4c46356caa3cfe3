/*
 * Gives the sync log messages fixed event ids numbered up from one base value, so they run from
 * 39701 to 39709. Each id's name matches its field name. The manager and the per-server
 * synchronizer pass these ids to their log calls, so outcomes such as failed, out of sync or
 * restored can be filtered by id.
 */
using Microsoft.Extensions.Logging;

namespace Melsano.Commons.NtpSync;

internal static class EventIds
{
	private const int BaseEventId = 39700;

	public static readonly EventId NtpServerSyncStarted = new(BaseEventId + 1, nameof(NtpServerSyncStarted));
	public static readonly EventId NtpServerSyncError = new(BaseEventId + 2, nameof(NtpServerSyncError));
	public static readonly EventId NtpServerSyncStopped = new(BaseEventId + 3, nameof(NtpServerSyncStopped));
	public static readonly EventId NtpServerSyncFailed = new(BaseEventId + 4, nameof(NtpServerSyncFailed));
	public static readonly EventId NtpServerSynchronized = new(BaseEventId + 5, nameof(NtpServerSynchronized));
	public static readonly EventId NtpServerOutOfSync = new(BaseEventId + 6, nameof(NtpServerOutOfSync));
	public static readonly EventId NtpServerRestored = new(BaseEventId + 7, nameof(NtpServerRestored));
	public static readonly EventId UsingServerNotInSync = new(BaseEventId + 8, nameof(UsingServerNotInSync));
	public static readonly EventId FallingBackToSystemClock = new(BaseEventId + 9, nameof(FallingBackToSystemClock));
}
