/*
 * Keeps one NTP server's correction offset and health up to date. StartAsync runs a first query in
 * the caller, then starts a background loop until the token is cancelled. The loop re-queries
 * every SyncPeriod while the server is Up and every RetryDelay otherwise. Each query either marks
 * the server Down or stores a new LastSync. In the second case it sets Status from an absolute
 * offset limit or, when no limit is set, from the offset's hourly drift rate. NtpManager reads
 * Status and LastSync to choose the offset it applies.
 */
using GuerrillaNtp;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Commons.NtpSync;

internal class NtpServerSynchronizer
{
	private readonly NtpSyncOptions syncOptions;
	private readonly NtpServerOptions serverOptions;
	private readonly ILogger<NtpServerSynchronizer> logger;

	/// <summary>
	/// Records when the server first left Up. It is kept through switches between Down and
	/// OutOfSync and cleared on Up, so it measures the whole outage.
	/// </summary>
	private DateTimeOffset? downOrDrifingSince;
	private NtpServerStatus _status;


	public NtpSyncResult LastSync { get; private set; }

	public Task SynchronizationTask { get; private set; }

	public string Name { get; private set; }

	public NtpServerStatus Status
	{
		get => _status;
		private set
		{
			// The null check skips the restore log on the first successful sync, since no outage
			// was recorded yet. For example, Down at 10:00, OutOfSync at 10:01 and Up at 10:05
			// logs a downtime of 5 minutes.
			if (value == NtpServerStatus.Up && _status != NtpServerStatus.Up && downOrDrifingSince != null)
			{
				logger.LogWarning(
					EventIds.NtpServerRestored,
					"NTP server {NtpServerName} is back up after {Downtime}",
					Name,
					DateTimeOffset.Now - downOrDrifingSince.Value
				);
			}

			_status = value;

			if (value == NtpServerStatus.Up)
			{
				downOrDrifingSince = null;
			}
			else
			{
				downOrDrifingSince ??= DateTimeOffset.Now;
			}
		}
	}


	public NtpServerSynchronizer(
		NtpSyncOptions syncOptions,
		string serverName,
		NtpServerOptions serverOptions,
		ILogger<NtpServerSynchronizer> logger
	)
	{
		this.syncOptions = syncOptions;
		Name = serverName;
		this.serverOptions = serverOptions;
		this.logger = logger;
	}


	public async Task StartAsync(CancellationToken ct)
	{
		// Query failures are caught inside synchronizeAsync, so an unreachable server does not
		// fail startup and simply starts as Down.
		await synchronizeAsync(ct);

		SynchronizationTask = Task.Run(() => syncLoopAsync(ct));
	}


	private async Task syncLoopAsync(CancellationToken ct)
	{
		logger.LogInformation(
			EventIds.NtpServerSyncStarted,
			"Started synchronization job with NTP server {NtpServerName}",
			Name
		);

		try
		{
			while (true)
			{
				// Up servers wait SyncPeriod (default 1 h), and Down or OutOfSync servers wait
				// RetryDelay (default 1 min). A negative delay other than -1 ms makes Task.Delay
				// throw outside the inner try, which ends the loop through the crash handler.
				await Task.Delay(Status == NtpServerStatus.Up ? syncOptions.SyncPeriod : syncOptions.RetryDelay, ct);
				ct.ThrowIfCancellationRequested();

				try
				{
					await synchronizeAsync(ct);
				}
				catch (Exception ex) when (ex is not OperationCanceledException)
				{
					logger.LogError(
						EventIds.NtpServerSyncError,
						ex,
						"An exception has occurred while syncronizing with NTP server {NtpServerName}",
						Name
					);

					// Catches anything else synchronizeAsync throws. Marking the server Down makes
					// the next wait RetryDelay.
					Status = NtpServerStatus.Down;
				}
			}
		}
		catch (OperationCanceledException)
		{
			logger.LogInformation(
				EventIds.NtpServerSyncStopped,
				"Stopped synchronization job with NTP server {NtpServerName}",
				Name
			);
		}
		catch (Exception ex)
		{
			logger.LogError(
				ex,
				"NTP synchronization job with server {NtpServerName} crashed!",
				Name
			);
		}
	}


	private async Task synchronizeAsync(CancellationToken ct)
	{
		// Creates a new client for each query, with host, timeout and port taken from this
		// server's options.
		var client = new NtpClient(serverOptions.Host, serverOptions.Timeout, serverOptions.Port);

		TimeSpan correctionOffset;

		try
		{
			var sw = Stopwatch.StartNew();

			// Cancellation during the query also lands in the catch below and marks the server
			// Down. The loop then exits at its next delay.
			correctionOffset = (await client.QueryAsync(ct)).CorrectionOffset;

			logger.LogDebug(
				"NTP server {NtpServerName} responded in {Duration} ms",
				Name,
				sw.ElapsedMilliseconds
			);
		}
		catch (Exception ex)
		{
			logger.LogWarning(
				EventIds.NtpServerSyncFailed,
				ex,
				"Cannot query NTP server {NtpServerName}",
				Name
			);

			Status = NtpServerStatus.Down;

			// LastSync is left unchanged, so NtpManager can still use the previous offset as a
			// fallback.
			return;
		}

		// In absolute mode, an offset strictly below MaxOffset makes the server Up. Otherwise the
		// warning is always logged, but the server becomes OutOfSync only with EnforceMaxOffset;
		// without it the server stays Up.
		if (syncOptions.MaxOffset != null)
		{
			// Absolute coerrection offset checking

			if (getAbsoluteTimeSpan(correctionOffset) < syncOptions.MaxOffset.Value)
			{
				logger.LogInformation(
					EventIds.NtpServerSynchronized,
					"Synchronized with NTP server {NtpServerName} with acceptable correction offset of {NtpOffset} ms",
					Name,
					correctionOffset.TotalMilliseconds
				);

				Status = NtpServerStatus.Up;
			}
			else
			{
				logger.LogWarning(
					EventIds.NtpServerOutOfSync,
					"Unacceptable offset detected after synchronizing with NTP server {NtpServerName} of {NtpOffset} ms",
					Name,
					correctionOffset.TotalMilliseconds
				);

				Status = syncOptions.EnforceMaxOffset ? NtpServerStatus.OutOfSync : NtpServerStatus.Up;
			}
		}
		else if (LastSync == null)
		{
			// First sync: don't check the correction offset drift, just sync

			logger.LogInformation(
				EventIds.NtpServerSynchronized,
				"Initial synchronization with NTP server {NtpServerName} resulted in correction offset {NtpOffset} ms",
				Name,
				correctionOffset.TotalMilliseconds
			);

			Status = NtpServerStatus.Up;
		}
		else
		{
			// Correction offset drift rate checking

			var drift = correctionOffset - LastSync.Offset;

			var elapsed = DateTimeOffset.Now - LastSync.Date;

			// Scales the drift to one hour. For example, an offset of 100 ms followed by 350 ms
			// after 30 minutes gives a drift of 250 ms, a ratio of 2 and a rate of 500 ms/h. That
			// rate is below the 5 s default, and a rate equal to the limit counts as unacceptable.
			var driftRate = TimeSpan.FromHours(1) / elapsed * drift;

			if (getAbsoluteTimeSpan(driftRate) < syncOptions.MaxDriftRatePerHour)
			{
				logger.LogInformation(
					EventIds.NtpServerSynchronized,
					"Synchronized with NTP server {NtpServerName} with an acceptable drift of {Drift} ms after {DriftPeriod} s ({DriftRate} s/h) resulting in new correction offset {NtpOffset} ms",
					Name,
					drift.TotalMilliseconds,
					elapsed.TotalSeconds,
					driftRate.TotalSeconds,
					correctionOffset.TotalMilliseconds
				);

				Status = NtpServerStatus.Up;
			}
			else
			{
				logger.LogWarning(
					EventIds.NtpServerOutOfSync,
					"Unacceptable drift detected after synchronizing with NTP server {NtpServerName} of {Drift} ms after {DriftPeriod} s ({DriftRate} s/h) resulting in new correction offset {NtpOffset} ms",
					Name,
					drift.TotalMilliseconds,
					elapsed.TotalSeconds,
					driftRate.TotalSeconds,
					correctionOffset.TotalMilliseconds
				);

				Status = syncOptions.EnforceMaxDrift ? NtpServerStatus.OutOfSync : NtpServerStatus.Up;
			}
		}

		// LastSync is stored even when the server is OutOfSync. The next drift is therefore
		// measured from this reading, and NtpManager's fallback may use it.
		LastSync = new(DateTimeOffset.Now, correctionOffset);
	}


	private static TimeSpan getAbsoluteTimeSpan(TimeSpan span)
	{
		return span >= TimeSpan.Zero ? span : -span;
	}
}

/// <summary>
/// Values start at 1, so a new synchronizer's default status of 0 matches no value and never counts
/// as Up.
/// </summary>
internal enum NtpServerStatus
{
	Up = 1,
	Down = 2,
	OutOfSync = 3
}
