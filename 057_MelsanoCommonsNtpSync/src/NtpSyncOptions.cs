/*
 * Holds the sync settings bound from configuration and decides whether sync is on. Each seconds or
 * milliseconds property reads and writes the same value as its TimeSpan twin, so configuration can
 * use either form. Setting MaxOffset switches monitoring from drift rate to absolute offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melsano.Commons.NtpSync;

public class NtpSyncOptions
{
	public Dictionary<string, NtpServerOptions> Servers { get; set; }

	public TimeSpan SyncPeriod { get; set; } = TimeSpan.FromHours(1);

	public double SyncPeriodSeconds
	{
		get => SyncPeriod.TotalSeconds;
		set => SyncPeriod = TimeSpan.FromSeconds(value);
	}

	public TimeSpan RetryDelay { get; set; } = TimeSpan.FromMinutes(1);

	public double RetryDelaySeconds
	{
		get => RetryDelay.TotalSeconds;
		set => RetryDelay = TimeSpan.FromSeconds(value);
	}

	public bool RequireSync { get; set; } = false;

	public bool FallbackToSystemClock { get; set; } = true;

	public TimeSpan MaxDriftRatePerHour { get; set; } = TimeSpan.FromSeconds(5);

	public double MaxDriftRateSecondsPerHour
	{
		get => MaxDriftRatePerHour.TotalSeconds;
		set => MaxDriftRatePerHour = TimeSpan.FromSeconds(value);
	}

	public bool EnforceMaxDrift { get; set; } = false;

	public TimeSpan? MaxOffset { get; set; }

	public double? MaxOffsetSeconds
	{
		get => MaxOffset?.TotalSeconds;
		set => MaxOffset = value == null ? null : TimeSpan.FromSeconds(value.Value);
	}

	public bool EnforceMaxOffset { get; set; } = false;

	public bool Disabled { get; set; } = false;
}

internal static class NtpSyncOptionsExtensions
{
	public static bool IsEnabled(this NtpSyncOptions options)
	{
		return options.IsEnabled(out _);
	}

	/// <summary>
	/// Disabled is checked first, so an explicit disable wins over configured servers. The reason
	/// string is shown in the startup log.
	/// </summary>
	public static bool IsEnabled(this NtpSyncOptions options, out string disabledReason)
	{
		if (options.Disabled)
		{
			disabledReason = "explicitly disabled";
			return false;
		}

		if (options.Servers == null || !options.Servers.Any())
		{
			disabledReason = "no servers configured";
			return false;
		}

		disabledReason = null;

		return true;
	}
}

public class NtpServerOptions
{
	/// <summary>
	/// Lower values are preferred: servers are sorted ascending, and the first Up server supplies
	/// the offset.
	/// </summary>
	public int Priority { get; set; }

	public string Host { get; set; } = null!;

	public int? Port { get; set; }

	public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(1);

	/// <summary>
	/// Uses milliseconds, while the other numeric properties use seconds.
	/// </summary>
	public double TimeoutMS
	{
		get => Timeout.TotalMilliseconds;
		set => Timeout = TimeSpan.FromMilliseconds(value);
	}
}
