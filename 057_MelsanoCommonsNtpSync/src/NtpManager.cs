/*
 * Combines several per-server synchronizers into one clock. When the options enable sync,
 * InitializeAsync logs the settings, then starts one NtpServerSynchronizer per configured server
 * in ascending Priority order and keeps them in a list. Now adds an offset to the local clock,
 * chosen in order of preference. It uses the first Up server, else (unless RequireSync) the server
 * with the most recent stored offset, else zero if FallbackToSystemClock allows. Otherwise it
 * throws NtpTimeNotAvailableException. Both getters return this same instance.
 */
using Melsano.Abstractions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Commons.NtpSync;

/// <summary>
/// Serves as both manager and clock: GetTimeProvider and GetMelsanoTimeProvider both return this
/// instance.
/// </summary>
internal class NtpManager : INtpManager2, INtpManager, ITimeProvider, Abstractions.ITimeProvider
{
	private readonly IOptions<NtpSyncOptions> options;
	private readonly IApplicationLifetime appLifetime;
	private readonly ILogger<NtpManager> logger;
	private readonly ILoggerFactory loggerFactory;

	/// <summary>
	/// Holds the synchronizers in ascending Priority order, and getOffset relies on that order to
	/// prefer the lowest Priority value.
	/// </summary>
	private readonly List<NtpServerSynchronizer> servers = new();


	public NtpManager(
		IOptions<NtpSyncOptions> options,
		IApplicationLifetime appLifetime,
		ILogger<NtpManager> logger,
		ILoggerFactory loggerFactory
	)
	{
		this.options = options;
		this.appLifetime = appLifetime;
		this.logger = logger;
		this.loggerFactory = loggerFactory;
	}


	public async Task InitializeAsync()
	{
		if (!options.Value.IsEnabled(out var disabledReason))
		{
			logger.LogInformation(
				"NTP synchronization is disabled (" + disabledReason + ")"
			);

			return;
		}

		// This lazy query is enumerated twice below. OrderBy is stable, so servers with equal
		// Priority keep dictionary order both times.
		var sortedServers = options.Value.Servers.OrderBy(s => s.Value.Priority);

		var infoBuilder = new StringBuilder();

		infoBuilder.AppendLine("# Starting NTP syncronization");
		infoBuilder.AppendLine($"- SyncPeriod            : {options.Value.SyncPeriod}");
		infoBuilder.AppendLine($"- RetryDelay            : {options.Value.RetryDelay}");
		infoBuilder.AppendLine($"- RequireSync           : {options.Value.RequireSync}");

		if (!options.Value.RequireSync)
		{
			infoBuilder.AppendLine($"- FallbackToSystemClock : {options.Value.FallbackToSystemClock}");
		}

		infoBuilder.AppendLine("- Monitoring mode       : " + (options.Value.MaxOffset != null ? "absolute offset" : "offset drift"));

		if (options.Value.MaxOffset != null)
		{
			infoBuilder.AppendLine($"- MaxOffset             : {options.Value.MaxOffset}");
			infoBuilder.AppendLine($"- EnforceMaxOffset      : {options.Value.EnforceMaxOffset}");
		}
		else
		{
			infoBuilder.AppendLine($"- MaxDriftRatePerHour   : {options.Value.MaxDriftRatePerHour}");
			infoBuilder.AppendLine($"- EnforceMaxDrift       : {options.Value.EnforceMaxDrift}");
		}

		foreach (var (name, server) in sortedServers)
		{
			infoBuilder.AppendLine($"");
			infoBuilder.AppendLine($"## Server {name}");
			infoBuilder.AppendLine($"- Host     : {server.Host}");
			infoBuilder.AppendLine($"- Port     : {server.Port}");
			infoBuilder.AppendLine($"- Priority : {server.Priority}");
			infoBuilder.AppendLine($"- Timeout  : {server.Timeout}");
		}

		logger.LogInformation(infoBuilder.ToString());

		foreach (var (name, server) in sortedServers)
		{
			var syncServer = new NtpServerSynchronizer(options.Value, name, server, loggerFactory.CreateLogger<NtpServerSynchronizer>());

			// Each server's first query finishes before the next server starts, and a synchronizer
			// is added only afterwards. As a result, Now during startup sees only servers that
			// have already been queried.
			await syncServer.StartAsync(appLifetime.ApplicationStopping);

			servers.Add(syncServer);
		}
	}


	[Obsolete("Use GetMelsanoTimeProvider() instead")]
	public ITimeProvider GetTimeProvider()
	{
		return this;
	}

	public Abstractions.ITimeProvider GetMelsanoTimeProvider()
	{
		return this;
	}


	/// <summary>
	/// Adds the offset to the local clock. For example, a local time of 12:00:00.000 with an offset
	/// of +250 ms gives 12:00:00.250.
	/// </summary>
	public DateTimeOffset Now => DateTimeOffset.Now + getOffset();


	private TimeSpan getOffset()
	{
		// A server is Up only after a query within limits, or one made with enforcement off. The
		// first Up server in list order wins.
		var server = servers.FirstOrDefault(s => s.Status == NtpServerStatus.Up);

		if (server != null)
		{
			logger.LogDebug(
				"Using offset from {NtpServerStatus} server {NtpServerName}: {NtpOffset} ms",
				server.Status,
				server.Name,
				server.LastSync.Offset.TotalMilliseconds
			);

			return server.LastSync.Offset;
		}

		if (options.Value.RequireSync)
		{
			throw new NtpTimeNotAvailableException(
				"No NTP servers are currently in sync (" + getServerStatuses() + ")"
			);
		}

		// Without RequireSync, the latest stored offset of a Down or OutOfSync server is still
		// preferred over the raw system clock, however old it is.
		var serverWithOffset = servers
			.Where(s => s.LastSync != null)
			.OrderByDescending(s => s.LastSync.Date)
			.FirstOrDefault();

		if (serverWithOffset != null)
		{
			logger.LogWarning(
				EventIds.UsingServerNotInSync,
				"Using offset from {NtpServerStatus} server {NtpServerName}: {NtpOffset} ms",
				serverWithOffset.Status,
				serverWithOffset.Name,
				serverWithOffset.LastSync.Offset.TotalMilliseconds
			);

			return serverWithOffset.LastSync.Offset;
		}

		// Reached only when no server has answered a query since startup.
		if (!options.Value.FallbackToSystemClock)
		{
			throw new NtpTimeNotAvailableException(
				"No NTP servers have been able to be contacted since the application started (" + getServerStatuses() + ")"
			);
		}

		logger.LogWarning(
			EventIds.FallingBackToSystemClock,
			"Falling back to system clock"
		);

		return TimeSpan.Zero;
	}


	private string getServerStatuses()
	{
		// Produces text such as "a: Up, b: Down" for the exception messages.
		return string.Join(", ", servers.Select(s => string.Format("{0}: {1}", s.Name, s.Status)));
	}
}

/// <summary>
/// Holds the local time of a successful query and the correction offset that query returned.
/// </summary>
internal class NtpSyncResult
{
	public DateTimeOffset Date { get; }
	public TimeSpan Offset { get; }


	public NtpSyncResult(
		DateTimeOffset date,
		TimeSpan offset
	)
	{
		Date = date;
		Offset = offset;
	}
}
