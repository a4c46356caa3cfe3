/*
 * Registers NTP synchronization with a service collection and returns a builder for binding its
 * options. One NtpManager singleton backs both manager interfaces. Both clock interfaces resolve
 * through factories that read the options at first resolution: when sync is disabled they return
 * the plain system clock, and otherwise the manager itself. The manager starts its synchronizers
 * only when InitializeAsync is called, so until then its clock has no server offsets.
 */
using Melsano.Abstractions;
using Melsano.Commons.NtpSync;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace Microsoft.Extensions.DependencyInjection;

public static class NtpSyncServiceCollectionExtensions
{
	/// <summary>
	/// Enables syncronization with NTP servers.
	/// </summary>
	public static INtpSyncBuilder AddNtpSync(this IServiceCollection services)
	{
		services.AddSingleton<SystemTimeProvider>();

		services.AddSingleton<NtpManager>();

		// Both manager interfaces forward to the same NtpManager instance, so there is one set of
		// synchronizers whichever interface is resolved.
		services.AddSingleton<INtpManager>(
			svcs => svcs.GetRequiredService<NtpManager>()
		);

		services.AddSingleton<INtpManager2>(
			svcs => svcs.GetRequiredService<NtpManager>()
		);

		// Drops any earlier registration of the newer clock interface, so the factory below is the
		// one resolved.
		services.RemoveAll<global::Melsano.Abstractions.ITimeProvider>();

		services.AddSingleton<global::Melsano.Abstractions.ITimeProvider>(
			svcs =>
			{
				var options = svcs.GetRequiredService<IOptions<NtpSyncOptions>>().Value;

				// If the options were never bound, Servers stays null and IsEnabled reports sync
				// as disabled.
				if (!options.IsEnabled())
				{
					// NTP synchronization is disabled, fallback to system clock
					return svcs.GetRequiredService<SystemTimeProvider>();
				}

				var ntpManager = svcs.GetRequiredService<INtpManager2>();

				return ntpManager.GetMelsanoTimeProvider();
			}
		);

		services.AddSingleton<global::Melsano.Commons.NtpSync.ITimeProvider> (
			svcs =>
			{
				var options = svcs.GetRequiredService<IOptions<NtpSyncOptions>>().Value;

				if (!options.IsEnabled())
				{
					// NTP synchronization is disabled, fallback to system clock
					return svcs.GetRequiredService<SystemTimeProvider>();
				}

				var ntpManager = svcs.GetRequiredService<INtpManager>();

				return ntpManager.GetTimeProvider();
			}
		);

		return new NtpSyncBuilder(services);
	}
}

internal class NtpSyncBuilder : INtpSyncBuilder
{
	public IServiceCollection Services { get; }

	public NtpSyncBuilder(IServiceCollection services)
	{
		Services = services;
	}
}

public interface INtpSyncBuilder
{
	IServiceCollection Services { get; }
}

public static class NtpSyncBuilderExtensions
{
	public static INtpSyncBuilder Configure(this INtpSyncBuilder builder, IConfigurationSection configurationSection)
	{
		// Binds the section onto NtpSyncOptions, where the seconds and milliseconds properties
		// accept plain numbers in place of TimeSpan strings.
		builder.Services.Configure<NtpSyncOptions>(configurationSection);

		return builder;
	}
}
